using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Xunit;

namespace Milarex.Libraries.WCFSupport.Tests
{
    public class ExceptionMarshallingTests
    {
        [Fact]
        public void FaultFromErrorHandlerIsRethrownAsTheOriginalException()
        {
            var version = MessageVersion.Soap12WSAddressing10;
            var inspector = new ExceptionMarshallingMessageInspector();
            Message fault = null;
            new ServiceErrorHandler().ProvideFault(new ArgumentException("Must be positive.", "amount"), version, ref fault);

            var exception = Assert.Throws<ArgumentException>(() => inspector.AfterReceiveReply(ref fault, null));
            Assert.Equal("amount", exception.ParamName);
            Assert.StartsWith("Must be positive.", exception.Message);

            var reply = Message.CreateMessage(version, "Divide", 3);
            var sent = reply;
            inspector.AfterReceiveReply(ref reply, null);
            Assert.Same(sent, reply);

            var plainFault = new FaultException(new FaultReason("Refused"), new FaultCode("Sender")).CreateMessageFault();
            var noDetail = Message.CreateMessage(version, plainFault, null);
            inspector.AfterReceiveReply(ref noDetail, null);
            Assert.True(noDetail.IsFault);
        }

        [Fact]
        public void BehaviorAddsOneInspectorToEachCallbackClientRuntime()
        {
            var behavior = new ServiceExceptionMarshallingBehavior();
            var host = TestService.Open(out _, behavior);
            try
            {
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
