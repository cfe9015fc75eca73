/*
 * Service behavior that installs one ServiceErrorHandler on every channel dispatcher of the host
 * when WCF applies dispatch behaviors. The handler shares the logger given to the constructor, and
 * the other two IServiceBehavior members do nothing.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Milarex.Libraries.Logging;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// Add the error handler to the service host.
    /// </summary>
    public class ServiceErrorHandlerBehavior : IServiceBehavior
    {
        private ILogger _log;

        public ServiceErrorHandlerBehavior(ILogger log = null)
        {
            _log = log ?? new NullLogger();
        }
        
        public void AddBindingParameters(ServiceDescription serviceDescription,
                                         ServiceHostBase serviceHostBase,
                                         Collection<ServiceEndpoint> endpoints,
                                         BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription,
                                          ServiceHostBase serviceHostBase)
        {
            // One handler instance is created and added to every dispatcher, so all endpoints
            // share it and its logger.
            var errorHandler = new ServiceErrorHandler(_log);
            // Each channel dispatcher on the host at this point gets the handler; calling this
            // method again would add it a second time.
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                channelDispatcher.ErrorHandlers.Add(errorHandler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
