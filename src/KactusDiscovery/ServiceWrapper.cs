using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the session channel of contract T to the application server valueA (host name) on
    /// port valueB, at net.tcp://valueA:valueB/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
