using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// Applies a MessageInspector that marshalls exceptions so abstract types can be returned in SoapFault
    /// responses from a service call. This should be used in a request response WCF service context.
    /// </summary>
    public class ServiceExceptionMarshallingBehavior : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription,  ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (var channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                // Assumes every dispatcher on the host is a ChannelDispatcher; any other kind
                // throws InvalidCastException.
                var channelDispatcher = (ChannelDispatcher)channelDispatcherBase;
                foreach (var endpoint in channelDispatcher.Endpoints)
                {
                    // The inspector goes on the callback client runtime, so it handles fault
                    // replies to calls the service makes back to its clients.
                    var clientRuntime = endpoint.DispatchRuntime.CallbackClientRuntime;
                    // Skipped when one is present, so applying the behavior twice adds no second
                    // inspector.
                    if (!clientRuntime.MessageInspectors.Any(i => i is ExceptionMarshallingMessageInspector))
                        clientRuntime.MessageInspectors.Add(new ExceptionMarshallingMessageInspector());
                }
            }
        } 

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
