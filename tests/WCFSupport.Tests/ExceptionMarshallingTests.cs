/*
 * Round-trips service exceptions through WCF fault messages. ServiceErrorHandler.ProvideFault
 * builds a fault from an exception, and ExceptionMarshallingMessageInspector.AfterReceiveReply
 * throws it again on the client. Ordinary replies, and faults without an exception detail, pass
 * through. A second test checks that ServiceExceptionMarshallingBehavior puts exactly one
 * inspector on each endpoint's callback client runtime of a TestService host.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Xunit;

namespace Milarex.Libraries.WCFSupport.Tests
{
    /// <summary>
    /// A fault detail that is not an exception; the static flag records whether any instance was
    /// ever deserialized.
    /// </summary>
    [Serializable]
    public class Note
    {
        public static bool Created;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Created = true;
        }
    }

    public class ExceptionMarshallingTests
    {
        [Fact]
        public void FaultFromErrorHandlerIsRethrownAsTheOriginalException()
        {
            var version = MessageVersion.Soap12WSAddressing10;
            var inspector = new ExceptionMarshallingMessageInspector();
            Message fault = null;
            var error = new ArgumentException("Must be positive.", "amount");
            Assert.Empty(error.Data); // Once looked at, Data is a dictionary that travels with the exception.
            new ServiceErrorHandler().ProvideFault(error, version, ref fault);

            // The fault is thrown again as the same exception type with ParamName kept; StartsWith
            // is used because ArgumentException.Message also carries the parameter name.
            var exception = Assert.Throws<ArgumentException>(() => inspector.AfterReceiveReply(ref fault, null));
            Assert.Equal("amount", exception.ParamName);
            Assert.StartsWith("Must be positive.", exception.Message);

            var reply = Message.CreateMessage(version, "Divide", 3);
            var sent = reply;
            inspector.AfterReceiveReply(ref reply, null);
            // A reply that is not a fault must come back as the very same message instance.
            Assert.Same(sent, reply);

            var plainFault = new FaultException(new FaultReason("Refused"), new FaultCode("Sender")).CreateMessageFault();
            var noDetail = Message.CreateMessage(version, plainFault, null);
            inspector.AfterReceiveReply(ref noDetail, null);
            Assert.True(noDetail.IsFault);

            // A detail that is not an exception must leave the fault in place and must not be
            // deserialized at all, which Note.Created would reveal.
            var noteFault = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason("Note"), new Note(), new NetDataContractSerializer());
            var notException = Message.CreateMessage(version, noteFault, null);
            inspector.AfterReceiveReply(ref notException, null);
            Assert.True(notException.IsFault);
            Assert.False(Note.Created);
        }

        [Fact]
        public void BehaviorAddsOneInspectorToEachCallbackClientRuntime()
        {
            var behavior = new ServiceExceptionMarshallingBehavior();
            var host = TestService.Open(out _, behavior);
            try
            {
                // Open already applied the behavior once, so this second call checks that applying
                // it again adds no second inspector.
                behavior.ApplyDispatchBehavior(host.Description, host);
                var endpoints = host.ChannelDispatchers.Cast<ChannelDispatcher>().SelectMany(d => d.Endpoints).ToList();
                Assert.NotEmpty(endpoints);
                foreach (var endpoint in endpoints)
                {
                    var inspectors = endpoint.DispatchRuntime.CallbackClientRuntime.MessageInspectors;
                    Assert.Single(inspectors.OfType<ExceptionMarshallingMessageInspector>());
                }
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
