using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the session channel of contract T to the application server on host servidor and
    /// port puerto, at net.tcp://servidor:puerto/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
