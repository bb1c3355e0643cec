/*
 * Creates the component for a scope's initial workflow run, or nothing once that run has finished.
 * If an InitialCompletionManager is supplied and reports the scope as completed, Create returns
 * null; without a manager it always builds a component. Building goes through a fresh
 * ImpersonatedWorkflowComponentCreator fed with the initial process info creator for the scope.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using System;

namespace Ellavan.ADA.Workflow.Common
{
    public class InitialComponentCreator : IWorkflowComponentCreator
    {
        private readonly ScopeCommonSettings scopeItemSettings;
        private readonly CommonContainerConfiguration commonConfiguration;
        private readonly TimeSpan waitTimeout;
        private readonly InitialCompletionManager initialCompletionManager;

        public InitialComponentCreator(
                ScopeCommonSettings scopeItem
            ,   CommonContainerConfiguration commonConfiguration
            ,   TimeSpan waitTimeout
            ,   InitialCompletionManager initialCompletionManager = null)
        {
            this.waitTimeout = waitTimeout;
            this.scopeItemSettings = scopeItem;
            this.commonConfiguration = commonConfiguration;
            this.initialCompletionManager = initialCompletionManager;
        }

        public WorkflowComponent Create()
        {
            // Callers must handle a null result, which means the initial run for this scope is
            // already complete.
            if (this.initialCompletionManager == null || !this.initialCompletionManager.IsInitialCompeleted(this.scopeItemSettings))
            {
                return this.CreateWorkingComponent().Create();
            }
            else
            {
                return null;
            }
        }        

        private IWorkflowComponentCreator CreateWorkingComponent()
        {
            var processInfoCreator = ProcessInfoCreatorFactory.GetInitialProcessInfoCreator(this.scopeItemSettings, this.commonConfiguration);
            return new ImpersonatedWorkflowComponentCreator(scopeItemSettings, this.commonConfiguration, processInfoCreator, this.waitTimeout);
        }
    }
}
