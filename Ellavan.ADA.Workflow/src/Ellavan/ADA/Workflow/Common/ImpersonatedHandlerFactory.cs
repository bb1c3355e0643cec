/*
 * Decides whether a change handler runs under the reporting account or under the process's own
 * account. The handler is wrapped in ImpersonatedHandler only when Windows authentication is
 * enabled and a user name is set. Otherwise the same instance comes back unchanged.
 */
using System.Diagnostics;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow.Common
{
    public class ImpersonatedHandlerFactory
    {
        public static IChangeHandler Create(IChangeHandler internalHandler, ReportingSettings reportingSettings, string errorMessage)
        {
            Trace.TraceInformation("Impersonation: create handler of type " + internalHandler.GetType().ToString());

            if (reportingSettings.WindowsAuthentication)
            {
                // With Windows authentication on but an empty user name, control falls through and
                // the handler is returned unwrapped.
                if (!string.IsNullOrEmpty(reportingSettings.UserName))
                {
                    Trace.TraceInformation("Impersonation: configured with reporting settings windows account '{0}'", reportingSettings.UserName);
                    return new ImpersonatedHandler(internalHandler, reportingSettings.UserName, reportingSettings.Password, errorMessage);                    
                }
            }

            Trace.TraceInformation("Impersonation: configured with default worker account from configuration file");
            return internalHandler;
        }		
    }
}
