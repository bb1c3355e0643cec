/*
 * Static entry points build analyzer, summary and initial workflow components for a scope. Each
 * one chooses an inner component creator and wraps it with one of the base factory's
 * upgrade-validation helpers. The analyzer path uses GetUpgradeValidationBasedComponent, while the
 * summary and initial paths use GetUpgradeValidatedComponent.
 */
namespace Ellavan.ADA.DirSyncMatcher.Workflow
{
    using System;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.Workflow.Common;
    using Ellavan.Auditing.Workflow;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public class AdWorkflowComponentsFactory : WorkflowComponentsFactory
    {
        public static WorkflowComponent GetAnalyzerWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan waitTimeout)
        {
            // The default creator receives the wait timeout, and its two trailing arguments are
            // passed as null.
            return GetUpgradeValidationBasedComponent(GetDefaultWorkflowComponentCreator(scopeItem, commonConfiguration, waitTimeout, null, null), scopeItem, commonConfiguration);
        }

        public static WorkflowComponent GetSummaryWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout, DataCollectionType dataCollectionType, bool incrementalUpdate = false)
        {
            // The collection type and incrementalUpdate, which defaults to false, are forwarded to
            // the WorkflowComponentCreator.
            return GetUpgradeValidatedComponent(new WorkflowComponentCreator(scopeItem, commonConfiguration, timeout, dataCollectionType, incrementalUpdate), scopeItem, commonConfiguration);
        }

        public static WorkflowComponent GetInitialWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout)
        {
            // The initial creator is given an ArchiveInitialCompletionManager built from the
            // common settings.
            return GetUpgradeValidatedComponent(new InitialComponentCreator(scopeItem, commonConfiguration, timeout, new ArchiveInitialCompletionManager(commonConfiguration.CommonSettings)), scopeItem, commonConfiguration);
        }
    }
}
