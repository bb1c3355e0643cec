/*
 * Workflow component that asks the state-in-time service client to collect an Azure snapshot for
 * one scope and writes the outcome to the collector event log. Run logs every service record the
 * client returns. If there are no records but the status is ServiceConnectionFailed, it logs one
 * failure record built from the result description. An exception from the collect call or from
 * logging is traced, logged as a failure record and turned into an unknown-item result instead of
 * being thrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.ConfigurationServerHelpers;
using Ellavan.O365.AzureAdResources;
using Ellavan.O365.AzureServiceClient.StateInTime;
using Ellavan.O365.AzureAd.Resources;
using EllaVanEventLog = Ellavan.Auditing.Services.EllaVanEventLog;

namespace Ellavan.O365.AzureAd.Workflow
{
    internal class SnapshotServiceWorkflowComponent : WorkflowComponent
    {
        private readonly ScopeCommonSettings _scopeSettings;
        private readonly SnapshotCollectorSettings _collectorSettings;

        public SnapshotServiceWorkflowComponent(ScopeCommonSettings scopeSettings, SnapshotCollectorSettings collectorSettings = null)
        {
            _scopeSettings = scopeSettings;
            // A null collector settings argument is replaced by a new SnapshotCollectorSettings,
            // so the client always receives an object.
            _collectorSettings = collectorSettings ?? new SnapshotCollectorSettings();
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken token)
        {
            WorkflowComponentExecutionResult result;
            // The event logger is created outside the try block, so a failure while loading the
            // configuration propagates out of Run instead of becoming a failure record.
            var eventLogger = CreateEventLogger();
            // The client is disposed when this block ends, whether collection succeeded or threw.
            using (var client = new AzureStateInTimeServiceClient())
            {
                try
                {
                    result = client.CollectAzureSnapshot(_scopeSettings.ContainerId, _scopeSettings.Id,
                        _collectorSettings);
                    // Returned records are logged even when the status is ServiceConnectionFailed;
                    // the fallback record is used only when the list is empty and the status is
                    // ServiceConnectionFailed. Any other status with no records logs nothing.
                    if (result.ServiceRecords.Any())
                    {
                        foreach (var serviceRecord in result.ServiceRecords)
                        {
                            eventLogger.LogRecord(serviceRecord);
                        }
                    }
                    else if (result.Status == WorkflowComponentStatus.ServiceConnectionFailed)
                    {
                        var serviceRecord = GetServiceRecordForServiceFailed(result.Description);
                        eventLogger.LogRecord(serviceRecord);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("SnapshotCollector logs: " + e);
                    var serviceRecord = GetServiceRecordForServiceFailed(e.Message);
                    eventLogger.LogRecord(serviceRecord);
                    // The failure result is built from the scope name alone; the exception details
                    // go only to the trace and the event record.
                    result = WorkflowComponentExecutionResultHelper.CreateUnknownItemResult(_scopeSettings.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Puts the message into the AzureSnapshotCollectingError format and marks the record as
        /// Failure for the scope name and the collector event source.
        /// </summary>
        private ServiceRecord GetServiceRecordForServiceFailed(string exceptionMessage)
        {
            var translation = string.Format(Resources.Resources.AzureSnapshotCollectingError, exceptionMessage);
            return new ServiceRecord(translation, _scopeSettings.Name, Status.Failure, CollectorResources.EventSource);
        }

        /// <summary>
        /// Loads the container configuration on each call to get the container name for the event
        /// logger, which is created with the message-text and health-event filters.
        /// </summary>
        private EllaVanEventLog.ICollectorEventLogger CreateEventLogger()
        {
            var settings = new AzureAdConfigurationProvider(_scopeSettings.ContainerId, _scopeSettings.Id)
                .GetConfiguration();

            return new EllaVanEventLog.CollectorEventLogger(settings.AuditSystemSettings.ContainerName,
                CollectorResources.EventSource,
                EllaVanEventLog.SystemRecordFilter.FilterMessageText, EllaVanEventLog.SystemHealthEventFilter.Filter);
        }
    }
}
