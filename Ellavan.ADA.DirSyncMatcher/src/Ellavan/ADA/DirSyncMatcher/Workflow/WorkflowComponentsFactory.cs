/*
 * Static helpers that assemble workflow components for a scope. They build a default impersonated
 * creator from process info, an upgrade component, and that upgrade component wrapped by one of
 * two AD validation creators. The wrappers get the already built upgrade component through a
 * delegate, so every call of that delegate returns the same instance.
 * GetDefaultUpgradeValidationBasedComponent chains these three steps: default creator, then
 * upgrade component, then the validation-based wrapper.
 */
using System;
using Ellavan.ADA.Common.Filter;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.DirSyncMatcher.Workflow
{
    public abstract class WorkflowComponentsFactory
    {
        public static IWorkflowComponentCreator GetDefaultWorkflowComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration,
            TimeSpan waitTimeout, string suffix = null, string application = null)
        {
            var processInfoCreator = ProcessInfoCreatorFactory.GetProcessInfoCreator(scopeItem, commonConfiguration, suffix, application);
            
            return new ImpersonatedWorkflowComponentCreator(scopeItem, commonConfiguration, processInfoCreator, waitTimeout);
        }

        /// <summary>
        /// Returns a RenvatiaUpgradeWorkflowComponent; the two public validation methods differ
        /// only in which creator wraps this result.
        /// </summary>
        protected static WorkflowComponent GetUpgradeComponent(
            IWorkflowComponentCreator componentCreator,
            ScopeCommonSettings itemSettings,
            CommonSettings commonSettings,
            AuditSystemCommonSettings auditSystemSettings)
        {
            var upgradeDirsync = new RenvatiaUpgradeWorkflowComponent(componentCreator, itemSettings, commonSettings, auditSystemSettings);
            return upgradeDirsync;
        }

        public static WorkflowComponent GetDefaultUpgradeValidationBasedComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration,
            TimeSpan timeout, string arguments = null)
        {
            // arguments lands in the suffix parameter of GetDefaultWorkflowComponentCreator, and
            // application stays null.
            var upgradeValidationBasedComponent = GetUpgradeValidationBasedComponent(GetDefaultWorkflowComponentCreator(scopeItem, commonConfiguration,
                timeout, arguments), scopeItem, commonConfiguration);
            return upgradeValidationBasedComponent;
        }

        public static WorkflowComponent GetUpgradeValidatedComponent(IWorkflowComponentCreator componentCreator, ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration)
        {
            var component = GetUpgradeComponent(componentCreator, scopeItem, commonConfiguration.CommonSettings, commonConfiguration.AuditSystemSettings);
            // The component is built before the creator, and the lambda only hands back that
            // instance.
            IWorkflowComponentCreator creator = new AdValidationComponentCreator(scopeItem, commonConfiguration, new WorkflowComponentCreatorFunc(() => component));
            var validatedComponent = creator.Create();
            return validatedComponent;
        }

        public static WorkflowComponent GetUpgradeValidationBasedComponent(IWorkflowComponentCreator componentCreator, ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration)
        {
            var component = GetUpgradeComponent(componentCreator, scopeItem, commonConfiguration.CommonSettings, commonConfiguration.AuditSystemSettings);
            IWorkflowComponentCreator creator = new AdValidationBasedComponentCreator(scopeItem, commonConfiguration, new WorkflowComponentCreatorFunc(() => component));
            var validationBasedComponent = creator.Create();
            return validationBasedComponent;
        }
    }
}
