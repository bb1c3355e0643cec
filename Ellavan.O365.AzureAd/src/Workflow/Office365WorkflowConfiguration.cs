/*
 * Holds the configuration of a single Office 365 scope item, with a logger that writes filtered
 * service records to a per-scope file under the short-term archive.
 */
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class Office365WorkflowConfiguration : AzureAdWorkflowConfiguration
    {
        public Office365WorkflowConfiguration(System.Guid containerId, System.Guid scopeItemId) : base(containerId, scopeItemId)
        {
        }

        private ILogger _logger;
        public override ILogger Logger
        {
            get
            {
                // The logger is built once, on first access, and reused afterwards. The filter
                // reads existing service records through a delegate rather than taking a snapshot
                // when it is constructed.
                if (this._logger == null)
                {
                    var loggingManager = new TeamsLoggingManager(this.Configuration.ScopeSettings.Id, this.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);
                    var serviceLogger = new ServiceLogger(loggingManager.CreateFilePath(), false);
                    var recordFilter = new SmartServiceRecordFilter(() => loggingManager.GetServiceRecords());
                    this._logger = new FilteringLogger(recordFilter.Filter, serviceLogger);
                }

                return this._logger;
            }
        }
    }
}
