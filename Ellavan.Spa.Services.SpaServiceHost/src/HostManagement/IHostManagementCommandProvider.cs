// Written from its callers (ServiceHostProxy, which subscribes to it) and its one implementer
// (HostManagementCommandProvider): the commands the host management channel hands to the running
// host, missing from the tree.
using System;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
    internal interface IHostManagementCommandProvider
    {
        event EventHandler<ForceCollectSitEventArgs> OnForceCollectSit;

        void ForceCollectSid(string containerId, string item);
    }
}
