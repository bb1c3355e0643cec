/*
 * Handles an incoming force-collect service call. It logs the request, finds the parameters stored
 * for the current operation context, and passes the container id and item to their command
 * provider, which raises the event to its subscribers. Failures never reach the caller; they are
 * only logged as warnings.
 */
using Common.Logging;
using Ellavan.Spa.Services.Interfaces.HostManagement;
using Ellavan.Spa.Services.SpaServiceHost.Services;
using System;
using System.ServiceModel;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
    /// <summary>
    /// This class implements HostManagement service contract
    /// </summary>
    internal class HostManagement : IHostManagement
    {
        private static readonly ILog m_Log = LogManager.GetCurrentClassLogger();

        public void ForceCollectSit(string containerId, string item)
        {
            Exception lastEx = null;

            m_Log.Info("Force collect requested for container " + containerId + ", item " + item);

            HostManagementParams parameters = HostManagementService.GetParams(OperationContext.Current);

            // When no parameters are found for the context, the call returns without doing
            // anything and without logging a failure.
            if (parameters != null)
            {
                HostManagementCommandProvider cp = parameters.CommandProvider;

                try
                {
                    cp.ForceCollectSid(containerId, item);
                }
                catch (Exception ex)
                {
                    lastEx = ex;
                }
                finally
                {
                    if (lastEx != null)
                    {
                        m_Log.Warn(string.Format("ForceCollectSit failed: {0}", lastEx));
                    }
                }
            }
        }
    }
}
