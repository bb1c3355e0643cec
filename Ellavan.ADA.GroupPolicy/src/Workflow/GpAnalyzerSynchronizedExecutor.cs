/*
 * Runs the group policy analyzer workflow for one scope under a synchronized executor, passing the
 * scope id and the analyzer mutex name to the base class. CreateWorkflow builds each workflow from
 * a new GpAnalyzerWorkflowManager made from the stored settings. It picks the real-time workflow
 * for NoDataCollect and the full collection workflow for every other type.
 */
namespace Ellavan.ADA.GroupPolicy.Workflow
{
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Resources;
    using Ellavan.ADA.DirSyncMatcher;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Auditing.Workflow;
    using Ellavan.Common.Services.Threading;

    public class GpAnalyzerSynchronizedExecutor : SynchronizedWorkflowExecutor
    {
        private readonly ILogger _logger;

        private readonly GroupPolicySettings _setting;

        private readonly AdCollectorSettings _collectorSettings;

        private readonly string _errorFileName;

        private readonly DataCollectionType _dataCollectionType;

        /// <summary>
        /// Optional; it stays null when the caller omits it and is passed unchanged to the workflow
        /// manager, as is the error file name.
        /// </summary>
        private readonly ICancellationTokenSource _cts;

        public GpAnalyzerSynchronizedExecutor(
            GroupPolicySettings setting, 
            AdCollectorSettings collectorSettings, 
            ILogger logger, 
            DataCollectionType dataCollectionType,
            ICancellationTokenSource cancellationToken = null,
            string errorFileName = null)
            : base(setting.ScopeSettings.Id, UntranslatableRes.GpAnalyzerMutexName)
        {
            this._setting = setting;
            this._collectorSettings = collectorSettings;
            this._logger = logger;
            this._errorFileName = errorFileName;
            this._dataCollectionType = dataCollectionType;
            this._cts = cancellationToken;
        }

        protected override IWorkflow CreateWorkflow()
        {
            // A new manager is made on each call, so its collector settings are loaded and its
            // start time taken afresh every time a workflow is created.
            GpAnalyzerWorkflowManager gpAnalyzerWorkflowManager = new GpAnalyzerWorkflowManager(this._setting, this._collectorSettings, this._logger, this._dataCollectionType, _cts, this._errorFileName);
            return this._dataCollectionType == DataCollectionType.NoDataCollect ? gpAnalyzerWorkflowManager.CreateRealTimeWorkflow() : gpAnalyzerWorkflowManager.CreateFullCollectionWorkflow();
        }

    }
}
