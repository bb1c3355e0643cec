/*
 * Supplies the executor for a real-time mailbox audit scope item, but only when the Exchange
 * Online audited-system license check passes.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using Ellavan.AuditCoreHelpers.LicenseHelper;

namespace Ellavan.O365.MailboxAudit
{
    public class RealTimeScopeItemWorkflow : MailboxAuditScopeItemWorkflow
    { 
        public RealTimeScopeItemWorkflow(MailboxAuditWorkflowConfiguration configuration) : base(configuration)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            // A fresh verifier is created and checked on every call. The executor receives the
            // configuration and logger held by the base workflow configuration.
            var licenseVerifier = new LicenseVerifier();
            if (licenseVerifier.CheckLicense(NombaOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid))
                return new RealTimeMailboxAuditWorkflowExecutor(WorkflowConfiguration.Configuration, WorkflowConfiguration.Logger);
            
            // Null is the result for the unlicensed case.
            return null;
        }
    }
}
