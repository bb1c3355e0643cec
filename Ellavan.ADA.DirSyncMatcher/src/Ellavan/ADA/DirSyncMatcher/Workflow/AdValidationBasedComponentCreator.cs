/*
 * Narrows the base creator's validation to a single ValidationResultChecker. Create then runs only
 * that check in place of the account, scope, tenant-scope and tombstone validators.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.ADA.DirSyncMatcher.Workflow
{
    using Ellavan.ADA.Common.Validation;
    using Ellavan.ADA.Workflow;
    using Ellavan.Auditing.Workflow;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public class AdValidationBasedComponentCreator : AdValidationComponentCreator
    {
        public AdValidationBasedComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, IWorkflowComponentCreator componentCreator)
            : base(scopeItem, commonConfiguration, componentCreator)
        {
        }

        protected override List<IValidator> CreateValidators()
        {
            // The checker is built from the container id, the audit system id, the short-term
            // archive path and the scope being audited.
            var resultChecker = new ValidationResultChecker(commonConfiguration.AuditSystemSettings.ContainerId,
                 commonConfiguration.AuditSystemSettings.Id, commonConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, scopeItem);

            return new List<IValidator> { resultChecker };
        }
    }
}
