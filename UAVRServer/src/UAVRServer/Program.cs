// Missing from the tree: the start of the UAVR server service (the shortest Main
// that runs the service class, so that mono-service or the Service Control Manager hosts it).
using System.ServiceProcess;

namespace UAVRServer
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new MainService());
        }
    }
}
