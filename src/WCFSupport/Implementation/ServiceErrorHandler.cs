/*
 * Turns exceptions from service operations into fault replies and logs the unexpected ones. WCF
 * calls ProvideFault to build the reply and HandleError to record the error. A serializable
 * exception travels whole in the fault detail, where ExceptionMarshallingMessageInspector can
 * deserialize and rethrow it on the client.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Runtime.Serialization;
using Milarex.Libraries.Logging;
using IErrorHandler = System.ServiceModel.Dispatcher.IErrorHandler;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// Handles errors raised in a service context and allows the service to return valid Faults.
    /// </summary>
    public class ServiceErrorHandler : IErrorHandler
    {
        private ILogger _log;

        public ServiceErrorHandler(ILogger log = null)
        {
            // A NullLogger stands in when no logger is given, so _log is never null in
            // HandleError.
            _log = log ?? new NullLogger();
        }

        public bool HandleError(Exception exception)
        {
            bool isHandled = false;
            switch (exception)
            {
                // Communication failures and a disposed client framing channel count as expected
                // disconnects and are not logged.
                case CommunicationException communicationException:
                case ObjectDisposedException disposedException when disposedException.ObjectName ==
                    "System.ServiceModel.Channels.ClientFramingDuplexSessionChannel":
                    isHandled = true;
                    break;
            }
            if (!isHandled)
            {
                _log.Critical(exception, "Unhandled exception on call to service method!");
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
            
            // Returning true for every exception tells WCF the error is handled, so it does not
            // abort the session and instance context.
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault faultMessage;
            // Check for serializable exception type first.
            if (error.GetType().IsSerializable)
            {
                // Code Sender, the exception message as reason, and the exception serialized with
                // its type information as the detail.
                faultMessage = MessageFault.CreateFault(
                    new FaultCode("Sender"),              // Caller / Sender
                    new FaultReason(error.Message),       // Exception Message
                    error,                                // Exception
                    new NetDataContractSerializer()       // Type marshalling support
                );
            }
            else
            {
                // Wrap other exception types into a Fault Exception.
                var fex = new FaultException(error.ToString());
                // Only the ToString text goes into the fault reason; the exception object itself
                // is not serialized.
                faultMessage = fex.CreateMessageFault();
            }

            fault = Message.CreateMessage(version, faultMessage, null); // Fault Message
        }
    }
}
