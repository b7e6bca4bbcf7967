using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF client channel of T to the application server: direccion is the server's
    /// address as host:port, servicio the service's name, reached at
    /// net.tcp://{direccion}/{servicio}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string direccion, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + direccion + "/" + servicio));
            channel = factory.CreateChannel();
        }

        public T Channel
        {
            get { return channel; }
        }
    }
}
