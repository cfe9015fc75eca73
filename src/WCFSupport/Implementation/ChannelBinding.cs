using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// An enum of supported connection types.
    /// </summary>
    public enum ConnectionType
    {
        HTTP,
        TCP,
        PIPE
    }

    /// <summary>
    /// Supports creation of a Binding for use with WCF services.
    /// </summary>
    public static class ChannelBinding
    {
        /// <summary>
        /// Creates a binding to use with the WCF channel.
        /// </summary>
        /// <param name="connectionType"></param> The connection type to be used when communicating with the WCF channel.
        /// <returns>A binding compatible with the WCF channel.</returns>
        public static Binding Create(ConnectionType connectionType)
        {
            Binding binding;

            switch (connectionType)
            {
                case ConnectionType.HTTP:
                // Any value outside the three named members falls through to HTTP, so binding is
                // always assigned before the timeouts below.
                default:
                    // Every transport raises its message, buffer and string quotas to int.MaxValue
                    // so large payloads are not rejected by the default quotas.
                    binding = new BasicHttpBinding
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        MaxBufferSize = int.MaxValue,
                        ReaderQuotas =
                        {
                            MaxStringContentLength = int.MaxValue
                        }
                    };
                    break;
                case ConnectionType.TCP:
                    binding = new NetTcpBinding
                    {
                        Security = new NetTcpSecurity
                        {
                            Mode = SecurityMode.Message,
                        },
                        MaxReceivedMessageSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        MaxBufferSize = int.MaxValue,
                        ReaderQuotas =
                        {
                            MaxStringContentLength = int.MaxValue
                        }
                    };
                    break;
                case ConnectionType.PIPE:
                    binding = new NetNamedPipeBinding
                    {
                        Security = new NetNamedPipeSecurity
                        {
                            Mode = NetNamedPipeSecurityMode.None, // Simplify connection between workbench and clients.
                        },
                        MaxReceivedMessageSize = int.MaxValue,
                        MaxBufferPoolSize = int.MaxValue,
                        MaxBufferSize = int.MaxValue,
                        ReaderQuotas =
                        {
                            MaxStringContentLength = int.MaxValue
                        }
                    };
                    break;
            }
            
            // Set after the switch so all transports share them; TimeSpan.MaxValue leaves opening,
            // closing, sending and receiving without a time limit.
            binding.OpenTimeout = TimeSpan.MaxValue;
            binding.CloseTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;
            binding.ReceiveTimeout = TimeSpan.MaxValue;

            return binding;
        }
    }
}
