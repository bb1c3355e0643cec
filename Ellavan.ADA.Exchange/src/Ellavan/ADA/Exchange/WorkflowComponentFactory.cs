/*
 * Wraps another component creator with validation for one tenant's Exchange collection. Create
 * reads the collector settings and makes sure the tenant's short-term archive folder exists. It
 * then builds account, account-scope and tenant-scope validators and hands them, with the inner
 * creator, to ValidationComponentCreator.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Validation;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.ADA.Exchange
{
    internal sealed class WorkflowComponentFactory : IWorkflowComponentCreator
    {
        private readonly ScopeCommonSettings tenant;
        private readonly CommonContainerConfiguration configuration;
        private readonly IWorkflowComponentCreator componentCreator;

        public WorkflowComponentFactory(ScopeCommonSettings tenant, CommonContainerConfiguration configuration, IWorkflowComponentCreator componentCreator)
        {
            this.tenant = tenant;
            this.configuration = configuration;
            this.componentCreator = componentCreator;
        }

        public Ellavan.Auditing.Workflow.WorkflowComponent Create()
        {
            var collectorSettings = GetCollectorSettings(tenant, configuration.CommonSettings);

            // The folder name is ExchangeConstants.TenantArchiveName formatted with the audit
            // system Id, not the tenant Id.
            var tenantArchivePath = Path.Combine(configuration.CommonSettings.AuditArchive.ShortTermArchivePath, string.Format(ExchangeConstants.TenantArchiveName, configuration.AuditSystemSettings.Id));
            // The folder is created before TenantScopeValidator receives its path. CreateDirectory
            // also succeeds if the folder already exists.
            if (!Directory.Exists(tenantArchivePath))
                Directory.CreateDirectory(tenantArchivePath);

            // The Kerberos binding time is taken once, here, while the tenant Id is passed as
            // braced GUID text.
            var validators = new List<IValidator>
            {
                new AccountValidator(tenant.AccountInfo, collectorSettings.KerberosServiceTicketBindingTimeInSeconds),
                new AccountScopeValidator(tenant.AccountInfo, tenant.Name),
                new TenantScopeValidator(tenantArchivePath, tenant.Id.ToString("B"), tenant.Name),
            };

            // DisableValidation is read through a delegate that re-reads the collector settings
            // each time ValidationComponentCreator invokes it.
            return new ValidationComponentCreator(validators, () => GetCollectorSettings(tenant, configuration.CommonSettings).DisableValidation, componentCreator).Create();
        }

        /// <summary>
        /// Settings come from the short-term archive path and the tenant name. Both Create and the
        /// validation delegate call this.
        /// </summary>
        protected static ExchCollectorSettings GetCollectorSettings(ScopeCommonSettings tenant, CommonSettings commonSettings)
        {
            return new ExchCollectorSettingsReader(
                commonSettings.AuditArchive.ShortTermArchivePath,
                tenant.Name).GetSettings();
        }
    }
}
