/*
 * Supplies a calculator service and a client channel to it for the WCF tests, with optional
 * service behaviors installed before the host opens.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Milarex.Libraries.WCFSupport.Tests
{
    [ServiceContract]
    public interface ICalculator
    {
        [OperationContract]
        int Divide(int a, int b);
    }

    public class Calculator : ICalculator
    {
        public int Divide(int a, int b)
        {
            return a / b;
        }
    }

    /// <summary>
    /// Hosts the calculator on a free localhost port over a BasicHttpBinding.
    /// </summary>
    public static class TestService
    {
        public static ServiceHost Open(out ICalculator client, params IServiceBehavior[] behaviors)
        {
            // Port 0 lets the OS choose a free port; the listener stops right away so that the
            // service host can bind that port instead.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var address = new Uri("http://localhost:" + port + "/calculator");
            var host = new ServiceHost(typeof(Calculator), address);
            host.AddServiceEndpoint(typeof(ICalculator), new BasicHttpBinding(), "");
            foreach (var behavior in behaviors)
            {
                // Behaviors must be added before Open, because the host applies them while it
                // opens.
                host.Description.Behaviors.Add(behavior);
            }
            host.Open();
            // The caller gets the open host back and is left to close or abort it.
            client = new ChannelFactory<ICalculator>(new BasicHttpBinding(), new EndpointAddress(address)).CreateChannel();
            return host;
        }
    }
}
