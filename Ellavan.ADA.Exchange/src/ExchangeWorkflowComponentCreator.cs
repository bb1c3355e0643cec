/*
 * Builds the Exchange workflow component, choosing between InitialComponentCreator and the
 * impersonated creator from ExWorkflowComponentsFactory. The choice is made on each Create call by
 * asking a completion manager, built from the container's common settings, whether initial
 * completion is done for this scope.
 */
using System;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Exchange.Workflow;

internal sealed class ExchangeWorkflowComponentCreator : IWorkflowComponentCreator
{
    private readonly ScopeCommonSettings _scopeCommonSettings;
    private readonly CommonContainerConfiguration _commonContainerConfiguration;
    private readonly InitialCompletionManager _initialCompletionManager;
    private readonly TimeSpan _topology_defaultProlongInterval;

    public ExchangeWorkflowComponentCreator(ScopeCommonSettings scopeCommonSettings,
        CommonContainerConfiguration commonContainerConfiguration, TimeSpan topology_defaultProlongInterval)
    {
        _topology_defaultProlongInterval = topology_defaultProlongInterval;
        _scopeCommonSettings = scopeCommonSettings;
        _commonContainerConfiguration = commonContainerConfiguration;
        _initialCompletionManager = new ExchInitialCompletionManager(commonContainerConfiguration.CommonSettings);
    }

    public WorkflowComponent Create()
    {
        IWorkflowComponentCreator exWorkflowComponentCreator;
        // Until initial completion is recorded, the initial creator is used and given no
        // completion manager; once it is recorded, later calls switch to the impersonated creator.
        if (!_initialCompletionManager.IsInitialCompeleted(_scopeCommonSettings))
        {
            exWorkflowComponentCreator = new InitialComponentCreator(
                _scopeCommonSettings,
                _commonContainerConfiguration,
                _topology_defaultProlongInterval,
                (InitialCompletionManager)null);
        }
        else
        {
            exWorkflowComponentCreator = ExWorkflowComponentsFactory.CreateImpersonatedCreator(
                _scopeCommonSettings,
                _commonContainerConfiguration,
                _topology_defaultProlongInterval, 
                null,
                null);                
        }

        // A new creator is built on every call, and only the component it creates is returned.
        return exWorkflowComponentCreator.Create();
    }
}
