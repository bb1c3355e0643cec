/*
 * Runs the initial Active Directory analysis for one scope item as a composite. It builds its
 * workflow with ActiveDirectoryWorkflowBuilder and sets up two child executors, a DirSync executor
 * followed by a full event collection executor. The settings, logger and error file name passed to
 * the constructor are shared by both parts.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher.Workflow;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// Synchronized workflow executor for initial analyzer execution
    /// </summary>
    public class AdInitialWorkflowExecutor : CompositeWorkflowExecutor
    {
        private readonly ILogger _logger;
        private readonly ActiveDirectorySettings _setting;
        private readonly string _errorFileName;

        /// <summary>
        /// Initialize a new instance of the <see cref="AdInitialWorkflowExecutor" />.
        /// </summary>
        /// <param name="scopeId">The scope identifier.</param>
        /// <param name="logger">The logger.</param>
        public AdInitialWorkflowExecutor(System.Guid scopeId, ActiveDirectorySettings setting, ILogger logger, string errorFileName)
            : base(scopeId, ResourceStrings.GetString(536770989))
        {
            this._setting = setting;
            this._logger = logger;
            this._errorFileName = errorFileName;
        }

        /// <summary>
        /// The builder receives the same settings, error file and logger that the child executors
        /// use.
        /// </summary>
        protected override IWorkflow CreateWorkflow()
        {
            var workflowFactory = new ActiveDirectoryWorkflowBuilder(this._setting, this._errorFileName, this._logger);

             return workflowFactory.BuildWorkflow();
        }

        protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
        {
            // Change collector settings are read from the short-term archive for this scope's name
            // and feed the summary collector options built below.
            var changeCollectorSettings = new EventCollectorSettingsManager(this._setting.CommonSettings.AuditArchive.ShortTermArchivePath, this._setting.ScopeSettings.Name);
            var changeSettings = changeCollectorSettings.GetSettings();
            // Executors are added in a fixed order, DirSync first and event collection second.
            var result = new List<SynchronizedExecutor>();

            result.Add(new DirSyncWorkflowExecutor(this._setting as ActiveDirectorySettings, this._setting.AuditSystemSettings, this._logger, null));
            // Pairs the summary collection options with summary reporting options and skips
            // nothing.
            var eventCollectOptions = new Ellavan.ADA.Common.EventCollector.DcOptionsContainer(EventCollectOptionsFactory.GetSummaryCollectorOptions(this._setting.AuditSystemSettings as Ellavan.AuditCoreHelpers.ConfigurationDataModel.AuditSystemCommonSettings, changeSettings),
                EventCollectReportingOptionsFactory.GetSummaryCollectorOptions(),
                 SkipOption.None);
            var fullCollectionExecutor = new EventWorkflowExecutor(this._setting as ActiveDirectoryCommonSettings, eventCollectOptions, this._logger, true, false, null, null);
            result.Add(fullCollectionExecutor);
            return result;
        }
    }
}
