// Stand-in of the application server: hosts ServicioKNmPrsag on this machine so that KNmPrsag
// can run. It is not the real server.
using System;
using System.ServiceModel;
using System.Threading;
using KNmPrsagBD.ServiceReference;

namespace KNmPrsagWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = Abrir(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Escuchando en " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{puerto}/IKNmPrsagWCF, the address that
        /// ServiceWrapper builds.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(ServicioKNmPrsag), new Uri("net.tcp://localhost:" + puerto + "/IKNmPrsagWCF"));
            host.AddServiceEndpoint(typeof(IKNmPrsagWCF), new NetTcpBinding(SecurityMode.None), "");
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }
    }
}
