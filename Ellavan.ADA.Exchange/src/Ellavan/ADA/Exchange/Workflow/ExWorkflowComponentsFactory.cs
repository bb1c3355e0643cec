/*
 * Builds the workflow component that runs one Exchange scope item, in a summary or an initial
 * variant. Each public builder makes a variant-specific creator, wraps it in an upgrade component
 * through GetUpgradeComponent, and then passes WorkflowComponentFactory a creator function that
 * returns that same wrapped instance. The factory's Create call yields the component the container
 * workflows run. CreateImpersonatedCreator is separate: it pairs a process-info creator with an
 * impersonated creator under the same timeout.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using System;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExWorkflowComponentsFactory
    {
        public static WorkflowComponent GetSummaryWorkflowComponent(ScopeCommonSettings scopeItem,
            CommonContainerConfiguration commonConfiguration, TimeSpan timeout)
        {
            // The summary path starts from an ExchangeWorkflowComponentCreator. The lambda below
            // captures upgradeComponent, so every call it gets returns this one wrapper rather
            // than a new one.
            IWorkflowComponentCreator componentCreator = new ExchangeWorkflowComponentCreator(scopeItem, commonConfiguration, timeout);
            WorkflowComponent upgradeComponent = GetUpgradeComponent(componentCreator,
                scopeItem, commonConfiguration.CommonSettings, commonConfiguration.AuditSystemSettings);
            IWorkflowComponentCreator creator = new WorkflowComponentFactory(scopeItem, commonConfiguration,
                new WorkflowComponentCreatorFunc(() => upgradeComponent));
            return creator.Create();
        }

        public static WorkflowComponent GetInitialWorkflowComponent(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout)
        {
            // The initial path differs only in its inner creator. InitialComponentCreator gets an
            // ExchInitialCompletionManager built from the container's common settings, so
            // completion is judged against that container's audit archive.
            IWorkflowComponentCreator componentCreator = new InitialComponentCreator(scopeItem, commonConfiguration, timeout, new ExchInitialCompletionManager(commonConfiguration.CommonSettings));
            WorkflowComponent upgradeComponent = GetUpgradeComponent(componentCreator,
                scopeItem, commonConfiguration.CommonSettings, commonConfiguration.AuditSystemSettings);
            IWorkflowComponentCreator creator = new WorkflowComponentFactory(scopeItem, commonConfiguration,
                new WorkflowComponentCreatorFunc(() => upgradeComponent));
            return creator.Create();
        }
        /// <summary>
        /// Both public builders go through this method, so it alone decides which upgrade wrapper
        /// surrounds the inner creator.
        /// </summary>
        protected static WorkflowComponent GetUpgradeComponent(IWorkflowComponentCreator componentCreator, ScopeCommonSettings itemSettings, CommonSettings commonSettings, AuditSystemCommonSettings auditSystemSettings)
        {
            return new RenvatiaUpgradeWorkflowComponent(componentCreator, itemSettings, commonSettings, auditSystemSettings);
        }

        /// <summary>
        /// The process-info creator comes from ProcessInfoCreatorFactory, chosen by the scope item,
        /// the configuration and the executable and file names. The impersonated creator then uses
        /// it with the given timeout.
        /// </summary>
        internal static IWorkflowComponentCreator CreateImpersonatedCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonConfiguration, TimeSpan timeout, string executableName, string fileName)
        {
            IProcessInfoCreator processInfoCreator = ProcessInfoCreatorFactory.GetProcessInfoCreator(scopeItem,
                    commonConfiguration, executableName, fileName);

            return new ImpersonatedWorkflowComponentCreator(scopeItem, commonConfiguration,
                processInfoCreator, timeout);
        }
    }
}
