/*
 * Builds a workflow for one Active Directory scope with two work items: a status item that reads
 * back the logger's output and reports errors to the error file, then a retention item for the
 * scope's service records directory.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    /// <summary>
    /// Active Directory legacy single process synchronized executor.
    /// </summary>
    public class AdLegacySingleProcessSynchronizedExecutor : SynchronizedWorkflowExecutor
    {
        private readonly ActiveDirectorySettings _settings;
        private readonly ILogger _logger;
        private readonly string _errorFileName;
        private readonly Repository _repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdLegacySingleProcessSynchronizedExecutor"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="errorFileName"></param>
        public AdLegacySingleProcessSynchronizedExecutor(ActiveDirectorySettings settings, ILogger logger, string errorFileName)
            : base(settings.ScopeSettings.Id, ResourceStrings.GetString(536770216))
        {
            this._settings = settings;
            this._logger = logger;
            this._errorFileName = errorFileName;
            // The repository is created once per executor and supplies the service records
            // directory used by the retention work item.
            _repository = RepositoryFactory.CreateStaRepository(_settings.CommonSettings.AuditArchive, _settings.ScopeSettings);
        }

        protected override IWorkflow CreateWorkflow()
        {
            var result = new Ellavan.Auditing.Workflow.Workflow(true);

            // The logger must also implement ILoggerReader; any other logger makes this cast throw
            // InvalidCastException.
            result.AddWorkItem(StatusActionFactory.CreateStatusWorkItem((ILoggerReader)this._logger, this._errorFileName, this._settings.ScopeSettings.Name, ChangeProviderType.ActiveDirectory, null, true));

            // Retention applies to the service records file of the analyzer inside the
            // repository's service records directory.
            result.AddWorkItem(ServiceRecordsRetentionFactory.CreateWorkItem(_settings, _repository.ServiceRecordsDirectory, UntranslatableRes.ServiceRecordsFileAdAnalyzer));
            return result;
        }
    }
}
