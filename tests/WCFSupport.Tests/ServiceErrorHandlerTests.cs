/*
 * Hosts the calculator with ServiceErrorHandlerBehavior and a logger that only counts its calls,
 * to check which errors reach the logger.
 */
using System;
using System.ServiceModel;
using Milarex.Libraries.Logging;
using Xunit;

namespace Milarex.Libraries.WCFSupport.Tests
{
    public class ServiceErrorHandlerTests
    {
        private class CountingLogger : ILogger
        {
            public int Count;

            public void Critical(Exception exception, string message)
            {
                Count++;
            }
        }

        [Fact]
        public void OnlyUnexpectedServiceExceptionsAreLogged()
        {
            var logger = new CountingLogger();
            var host = TestService.Open(out var calculator, new ServiceErrorHandlerBehavior(logger));
            try
            {
                Assert.Equal(3, calculator.Divide(6, 2));
                Assert.Equal(0, logger.Count);
                // Dividing by zero throws inside the service; the client sees some fault, and the
                // handler logs it exactly once.
                Assert.ThrowsAny<Exception>(() => calculator.Divide(1, 0));
                Assert.Equal(1, logger.Count);
            }
            finally
            {
                host.Abort();
            }

            // HandleError reports a CommunicationException as handled without logging it, so the
            // count stays at one.
            Assert.True(new ServiceErrorHandler(logger).HandleError(new CommunicationException()));
            Assert.Equal(1, logger.Count);
        }
    }
}
