/*
 * Builds the ordered list of executors for a Teams composite run. The base executors are placed
 * between a diff-query step in front and a data-analysis step at the end, and any validation
 * executors are moved to the very front. It keeps the workflow configuration so the added steps
 * get the same settings and logger.
 */
using System.Collections.Generic;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.O365.AzureActivityDataProvider.Teams;
using Ellavan.O365.AzureActivityDataProvider.Teams.Workflow.Executors;

internal sealed class TeamsCompositeWorkflowExecutor : MicrosoftTeamsCompositeExecutor
{
    private readonly Office365WorkflowConfiguration m_WorkflowConfiguration;

    public TeamsCompositeWorkflowExecutor(Office365WorkflowConfiguration configuration, bool isLiveProcessing = true)
        : base(configuration.Configuration, configuration.Logger, isLiveProcessing)
    {
        m_WorkflowConfiguration = configuration;
    }

    #region WorkflowExecutor

    protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
    {
        SynchronizedExecutor lastExecutor = null;
        var executors = new List<SynchronizedExecutor>();

        executors.Add(new MsTeamsDiffQueryWorkflowExecutor(m_WorkflowConfiguration.Configuration, m_WorkflowConfiguration.Logger));

        foreach (var executor in base.CreateExecutors())
        {
            lastExecutor = executor;

            // Example: if the base yields A, V, B and V is a TeamsValidationWorkflowExecutor, the
            // list becomes V, DiffQuery, A, B, DataAnalysis. Several validation executors end up
            // in reverse order, because each one is inserted at index 0.
            if (lastExecutor is TeamsValidationWorkflowExecutor)
            {
                executors.Insert(0, lastExecutor);
            }
            else
            {
                executors.Add(lastExecutor);
            }
        }

        executors.Add(new MsTeamsDataAnalysisWorkflowExecutor(m_WorkflowConfiguration.Configuration, m_WorkflowConfiguration.Logger));

        return executors;
    }

    #endregion WorkflowExecutor
}
