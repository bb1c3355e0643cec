/*
 * Snapshot variant of the workflow configuration whose logger keeps records in memory rather than
 * writing them to a service log file and the event log.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class AzureAdSnapshotWorkflowConfiguration : AzureAdWorkflowConfiguration
    {
        private ILogger _logger;

        public AzureAdSnapshotWorkflowConfiguration(Guid containerId, Guid scopeItemId)
            : base(containerId, scopeItemId)
        {
        }

        public override ILogger Logger
        {
            get
            {
                // The logger is built on first read and then cached. The filter's delegate always
                // returns a new empty list, so it never has earlier records to work from.
                if (_logger == null)
                {
                    var memoryLogger = new MemoryLogger();
                    var recordFilter = new SmartServiceRecordFilter(() => new List<ServiceRecord>());
                    _logger = new FilteringLogger(recordFilter.Filter, memoryLogger);
                }
                return _logger;
            }
        }
    }
}
