/*
 * Chooses which workflow component to build for a scope, based on whether initial collection has
 * completed according to the archive-backed completion manager created in the constructor. Once it
 * has, the default creator from WorkflowComponentsFactory is used with a suffix derived from the
 * data collection type; otherwise an InitialComponentCreator builds the component. The check runs
 * on each Create call, so repeated calls can yield different kinds of component as archive state
 * changes.
 */
using System;
using System.Text;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.ADA.Common;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;

internal sealed class WorkflowComponentCreator : IWorkflowComponentCreator
{
	private readonly ScopeCommonSettings scopeCommonSettings;
	private readonly CommonContainerConfiguration commonContainerConfiguration;
	private readonly bool isPasswordNotificationRequested;
	private readonly InitialCompletionManager initialCompletionManager;
	private readonly TimeSpan bkpWinDuration;
	private DataCollectionType dataCollectionType;

	public WorkflowComponentCreator(ScopeCommonSettings scopeCommonSettings, CommonContainerConfiguration containerConf, TimeSpan bkpWinDuration, DataCollectionType dataCollectionType, bool isSummarySendRequested = false)
	{
		this.bkpWinDuration = bkpWinDuration;
		this.scopeCommonSettings = scopeCommonSettings;
		this.commonContainerConfiguration = containerConf;
		// The isSummarySendRequested argument is stored here and affects only the suffix built in
		// Create.
		this.isPasswordNotificationRequested = isSummarySendRequested;
		this.dataCollectionType = dataCollectionType;

		this.initialCompletionManager = new ArchiveInitialCompletionManager(containerConf.CommonSettings);
	}

	public WorkflowComponent Create()
	{
		IWorkflowComponentCreator workflowComponentCreator;

		if (initialCompletionManager.IsInitialCompeleted(scopeCommonSettings))
		{
			string suffix = AdSummaryArgumentsHelper.GetSuffix(dataCollectionType);
			// The extra resource suffix is appended only on the completed path; the initial
			// creator receives no suffix at all.
			if (this.isPasswordNotificationRequested)
				suffix += StringResources.GetString(-1000466935);

			workflowComponentCreator = WorkflowComponentsFactory.GetDefaultWorkflowComponentCreator(scopeCommonSettings, commonContainerConfiguration, bkpWinDuration, suffix, null);
		}
		else
			workflowComponentCreator = new InitialComponentCreator(scopeCommonSettings, commonContainerConfiguration, bkpWinDuration, null);

		return workflowComponentCreator.Create();
	}
}
