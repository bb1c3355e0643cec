/*
 * Narrows the AD validation creator so the only validator around the wrapped component is a group
 * policy validation result checker.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow.Interfaces;

namespace Ellavan.ADA.GroupPolicy.Workflow {

    public class GpValidationBasedComponentCreator : AdValidationComponentCreator {
        public GpValidationBasedComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration,
            IWorkflowComponentCreator creator)
            : base(scopeItem, commonConfiguration, creator) {
        }

        protected override List<IValidator> CreateValidators() {
            // The checker is built from the container id, the audit system id, the short-term
            // archive path and the scope item, all read when the validators are created.
            var gpValidator = new GpValidationResultChecker(this.commonConfiguration.AuditSystemSettings.ContainerId, this.commonConfiguration.AuditSystemSettings.Id,
                this.commonConfiguration.CommonSettings.AuditArchive.ShortTermArchivePath, this.scopeItem);
            return new List<IValidator>() { gpValidator };
        }
    }
}
