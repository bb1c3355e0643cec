/*
 * Process entry point that hands one Service instance to the service runtime.
 */
using System.ServiceProcess;

internal static class ServiceLauncher
{

    private static void Main()
    {
        ServiceBase.Run(new ServiceBase[] { new Service() });
    }
}
