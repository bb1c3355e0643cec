/*
 * Makes a real-time scope item workflow whose executor exists only while the Exchange Online
 * audited system passes a license check.
 */
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.ExchangeOnline.ConfigurationServerHelpers;

namespace Ellavan.O365.ExchangeOnline
{
    public class RealTimeScopeItemWorkflow : ExchangeOnlineScopeItemWorkflow
    {
        /// <summary>Lost from the tree: the base class's constructor.</summary>
        public RealTimeScopeItemWorkflow(ExchangeOnlineWorkflowConfiguration configuration)
            : base(configuration)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            var verifier = new LicenseVerifier();
            // A fresh verifier checks the license on each call; when the check fails the method
            // returns null instead of an executor.
            return verifier.CheckLicense(ExchangeOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid)
                ? new RealTimeWorkflowExecutor(WorkflowConfiguration.Configuration, WorkflowConfiguration.Logger)
                : null;
        }
    }
}
