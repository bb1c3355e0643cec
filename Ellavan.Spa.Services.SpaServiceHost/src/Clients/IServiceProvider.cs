// Written from its callers (TaskService) and its one implementer (ServiceProvider): the services of
// one instance that the host's task service reaches, missing from the tree.
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients
{
    internal interface IServiceProvider : System.IDisposable
    {
        CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.ITaskService> GetTaskService();

        CustomResourceWrapper<Ellavan.Spa.Services.Interfaces.IHealthService> GetHealthService();
    }
}
