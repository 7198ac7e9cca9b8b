using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// WCF client channel for the contract T over a net.tcp session; valueA is the application
    /// server's host and valueB its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel proxy for T; it also implements IClientChannel.
        /// </summary>
        public T Channel { get; private set; }

        public ServiceWrapper(String valueA, String valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            this.Channel = factory.CreateChannel();
        }
    }
}
