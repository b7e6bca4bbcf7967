using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF client channel of T to the application server: valueA is the server's
    /// address as host:port, valueB the service's name, reached at net.tcp://{valueA}/{valueB}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
