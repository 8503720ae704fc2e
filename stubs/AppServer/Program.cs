// Stand-in for the application server that KNmCentp talks to, which can't be had here: it opens
// CentpService where ServiceWrapper connects for the given address and project.
namespace AppServer
{
    using System;
    using System.ServiceModel;
    using KNmCentpBD.ServiceReference;

    public static class Program
    {
        // Usage: AppServer.exe ADDRESS PROJECT USER PASSWORD; runs until Enter or the end of input.
        public static void Main(string[] args)
        {
            using (var host = Open(args[0], args[1], args[2], args[3]))
            {
                Console.WriteLine("Stand-in application server listening on " + host.Description.Endpoints[0].Address);
                Console.ReadLine();
            }
        }

        public static ServiceHost Open(string address, string project, string user, string password)
        {
            CentpService.User = user;
            CentpService.Password = password;
            var host = new ServiceHost(typeof(CentpService));
            host.AddServiceEndpoint(typeof(ICentpServiceContract), new NetTcpBinding(SecurityMode.None), address.TrimEnd('/') + "/" + project);
            host.Open();
            return host;
        }
    }
}
