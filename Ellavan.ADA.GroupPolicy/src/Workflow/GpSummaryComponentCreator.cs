/*
 * Chooses the workflow component for one scope item's Group Policy summary. When the initial
 * collection for that scope item is complete, it delegates to the default creator with a report
 * name suffix taken from the data collection type, adding "FullUmt" when a full GP snapshot is
 * requested. Otherwise it builds an initial-collection component. The completion check is repeated
 * on every Create call, so a later call can switch from the initial path to the default one.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.InitialCompletionServices;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GpSummaryComponentCreator : IWorkflowComponentCreator
    {
        private readonly ScopeCommonSettings mScopeItem;
        private readonly CommonContainerConfiguration mCommonContainerConfiguration;
        private readonly InitialCompletionManager mInitialCompletionManager;
        private readonly TimeSpan mWaitTimeout;
        /// <summary>
        /// Computed once in the constructor from the data collection type and never modified
        /// afterwards.
        /// </summary>
        private string reportNameSuffix;
        private bool collectFullGpSnapshot;

        public GpSummaryComponentCreator(ScopeCommonSettings scopeItem, CommonContainerConfiguration commonContainerConfiguration, TimeSpan waitTimeout, DataCollectionType dataCollectionType, bool collectFullGpSnapshot = false)
        {
            mWaitTimeout = waitTimeout;
            mScopeItem = scopeItem;
            mCommonContainerConfiguration = commonContainerConfiguration;
            this.collectFullGpSnapshot = collectFullGpSnapshot;

            reportNameSuffix = AdSummaryArgumentsHelper.GetSuffix(dataCollectionType);

            // Built once here and queried on every Create call.
            mInitialCompletionManager = new GpInitialCompletionManager(commonContainerConfiguration.CommonSettings);
        }

        public WorkflowComponent Create()
        {
            IWorkflowComponentCreator creator;
            // On the initial path the report suffix and the full-snapshot flag are not used at
            // all.
            if (mInitialCompletionManager.IsInitialCompeleted(mScopeItem))
            {
                string suffix = reportNameSuffix;
                if (collectFullGpSnapshot)
                {
                    // Appends "FullUmt" to a local copy, so the field stays the same across Create calls.
                    suffix += "FullUmt";
                }
                creator = GpWorkflowComponentsFactory.GetDefaultWorkflowComponentCreator(
                    mScopeItem, mCommonContainerConfiguration, mWaitTimeout, suffix);
            }
            else
            {
                creator = new InitialComponentCreator(mScopeItem, mCommonContainerConfiguration, mWaitTimeout);
            }

            return creator.Create();
        }
    }
}
