/*
 * Builds group policy workflow components by stacking creators as layers. Each chain puts a Pollux
 * upgrade component around the base creator, then places a validation layer around that upgrade
 * component. The summary and initial chains use GpValidationComponentCreator with its four
 * validators. The analyzer chain and the default chain use GpValidationBasedComponentCreator with
 * the validation result checker. Each upgrade component is built first and then handed to the
 * validation layer through a WorkflowComponentCreatorFunc whose lambda returns that same object.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.Upgrade.PolluxUpgrade;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;

namespace Ellavan.ADA.GroupPolicy.Workflow {
    /// <summary>
    /// Creates <see cref="WorkflowComponent"/> objects for Group Policy workflow.
    /// </summary>
    /// <remarks>
    /// Required to aggregate logic of components creation (i.e. maintenance logic as well as upgrade logic).
    /// </remarks>
    public class GpWorkflowComponentsFactory {

        /// <remarks>
        /// The analyzer components are the result of the initial workflow. It consists of 3 steps: collection, upgrade and validation.
        /// </remarks>
        public static WorkflowComponent GetAnalyzerWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan waitTimeout) {
            // The analyzer path uses the default impersonated creator with no extra arguments or
            // process list.
            return GetUpgradeValidationBasedComponent(GetDefaultWorkflowComponentCreator(scopeItem, commonConfiguration, waitTimeout), scopeItem, commonConfiguration);
        }

        public static WorkflowComponent GetSummaryWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout, Common.DataCollectionType dataCollectionType, bool incrementalUpdate = false) {
            var summaryCreator = new GpSummaryComponentCreator(scopeItem, commonConfiguration, timeout, dataCollectionType, incrementalUpdate);
            var validationCreator = GetUpgradeComponent(summaryCreator, scopeItem, commonConfiguration);
            // The lambda returns the already built upgrade component rather than creating a new
            // one, so every call to the inner creator yields the same instance.
            var maintenanceCreator = new GpValidationComponentCreator(scopeItem, commonConfiguration, new WorkflowComponentCreatorFunc(() => validationCreator));
            return maintenanceCreator.Create();
        }

        public static WorkflowComponent GetInitialWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout) {
            var initialCreator = new InitialComponentCreator(scopeItem, commonConfiguration, timeout, new GpInitialCompletionManager(commonConfiguration.CommonSettings));
            var validationCreator = GetUpgradeComponent(initialCreator, scopeItem, commonConfiguration);
            // This follows the same layering as the summary path, with InitialComponentCreator,
            // checked by GpInitialCompletionManager, as the innermost creator.
            var maintenanceCreator = new GpValidationComponentCreator(scopeItem, commonConfiguration, new WorkflowComponentCreatorFunc(() => validationCreator));
            return maintenanceCreator.Create();
        }

        public static WorkflowComponent GetDefaultUpgradeValidationBasedComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout, string arguments = null) {
            // The optional arguments flow unchanged into the process info creator of the default
            // impersonated creator.
            var defaultCreator = GetDefaultWorkflowComponentCreator(scopeItem, commonConfiguration, timeout, arguments);
            return GetUpgradeValidationBasedComponent(defaultCreator, scopeItem, commonConfiguration);
        }

        public static WorkflowComponent GetUpgradeValidationBasedComponent(IWorkflowComponentCreator componentCreator, ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration) {
            var upgradeComponent = GetUpgradeComponent(componentCreator, scopeItem, commonConfiguration);
            // The validation layer here is the result-checker variant, not the four-validator one
            // used by the summary and initial paths.
            var validationCreator = new GpValidationBasedComponentCreator(scopeItem, commonConfiguration, new WorkflowComponentCreatorFunc(() => upgradeComponent));
            return validationCreator.Create();
        }

        /// <summary>
        /// Gets upgrade component wrapping passed componentCreator.
        /// </summary>
        protected static WorkflowComponent GetUpgradeComponent(IWorkflowComponentCreator componentCreator, ScopeCommonSettings itemSettings, CommonContainerConfiguration configuration) {
            return new PolluxUpgradeWorkflowComponent(componentCreator, itemSettings, configuration);
        }

        internal static IWorkflowComponentCreator GetDefaultWorkflowComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout, string arguments = null, string processList = null) {
            // The process info creator is chosen by ProcessInfoCreatorFactory from the scope,
            // configuration, arguments and process list, both of which default to null.
            IProcessInfoCreator processInfoCreator = ProcessInfoCreatorFactory.GetProcessInfoCreator(scopeItem, commonConfiguration, arguments, processList);
            return new ImpersonatedWorkflowComponentCreator(scopeItem, commonConfiguration, processInfoCreator, timeout);
        }
    }
}
