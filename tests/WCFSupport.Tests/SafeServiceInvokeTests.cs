/*
 * Checks that SafeServiceInvoke swallows lost-connection errors and lets other errors out; the
 * overload with a value returns the given fallback when it swallows one.
 */
using System;
using System.ServiceModel;
using Xunit;

namespace Milarex.Libraries.WCFSupport.Tests
{
    public class SafeServiceInvokeTests
    {
        [Fact]
        public void LostConnectionsAreSwallowedAndOtherErrorsComeOut()
        {
            var host = TestService.Open(out var calculator);
            Assert.Equal(3, SafeServiceInvoke.Invoke(() => calculator.Divide(6, 2), -1));
            host.Close();
            // After Close the call can no longer reach the host, so the fallback -1 comes back
            // instead of an exception.
            Assert.Equal(-1, SafeServiceInvoke.Invoke(() => calculator.Divide(6, 2), -1));

            SafeServiceInvoke.Invoke(() => throw new CommunicationException());
            SafeServiceInvoke.Invoke(() => throw new ObjectDisposedException("System.ServiceModel.Channels.ServiceChannel"));
            Assert.Equal(-1, SafeServiceInvoke.Invoke<int>(
                () => throw new ObjectDisposedException("System.ServiceModel.Channels.ServiceChannel"), -1));

            // Only an ObjectDisposedException naming the service channel counts as a lost
            // connection; both overloads rethrow one that names any other object.
            Assert.Throws<ObjectDisposedException>(() => SafeServiceInvoke.Invoke(() => throw new ObjectDisposedException("Stream")));
            Assert.Throws<ObjectDisposedException>(() => SafeServiceInvoke.Invoke<int>(() => throw new ObjectDisposedException("Stream")));
        }
    }
}
