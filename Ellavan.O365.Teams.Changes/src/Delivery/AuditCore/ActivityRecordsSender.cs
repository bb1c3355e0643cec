using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Changes.Delivery.AuditCore
{
    /// <summary>
    /// Responsible for sending the list of received activity records nodes from the data collector service to the <c>Audit Archive</c>.
    /// </summary>
    public class ActivityRecordsSender
    {
        /// <summary>
        /// User-friendly message indicating that the <c>Audit Archive</c> component is unavailable.
        /// </summary>
        public const string AUDIT_ARCHIVE_UNAVAILABLE = "Audit Archive is unreachable.";

        /// <summary>
        /// User-friendly message indicating that the <c>Audit Archive</c> component is busy.
        /// </summary>
        public const string AUDIT_ARCHIVE_BUSY = "Audit Archive is busy.";

        private readonly AuditArchiveSettings _settings;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Initializes a new instance of <see cref="ActivityRecordsSender"/> with the specified audit archive settings and cancellation token.
        /// </summary>
        /// <param name="settings">The audit archive settings to be used for the retry mechanism in case of core service <c>busy</c> error.</param>
        /// <param name="cancellationToken">The cancellation token to be used to cancel this execution.</param>
        public ActivityRecordsSender(AuditArchiveSettings settings, CancellationToken cancellationToken)
        {
            _settings = settings;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Sends the list of given activity records nodes to the <c>Audit Archive</c>.
        /// </summary>
        /// <param name="activityRecordsNodes">The list of activity records nodes to be sent to the <c>Audit Archive</c>.</param>
        /// <exception cref="TeamsCollectorException">
        /// Indicates that an error has occurred while trying to send the list of activity records nodes to the <c>Audit Archive</c>.
        /// For example, audit archive is busy.
        /// </exception>
        public void Send(IList<IACNode> activityRecordsNodes)
        {
            // activityRecordsNodes must not be null. Its Count is read here before the try, so a
            // null list throws before any error mapping happens.
            Logger.Info($"Sending {activityRecordsNodes.Count} records to Audit Archive");
            // Every call builds a new proxy, so the retry state never carries from one Send call
            // to the next.
            var auditArchiveWriterProxy = new AuditArchiveWriterProxy(AuditArchiveWriterFactory.GetInstance(), _settings, _cancellationToken);
            try
            {
                // The container request goes through the same busy retry as the bulk put.
                using (var requestContainer = auditArchiveWriterProxy.MakeRecordsBulkContainer())
                {
                    foreach (var activityRecordsNode in activityRecordsNodes)
                    {
                        // Each record node is disposed right after it is added. The container has
                        // to keep its own copy or reference, because the nodes cannot be reused
                        // after Send.
                        using (activityRecordsNode)
                        {
                            // The dump runs only when the collector setting and debug logging are
                            // both on, which keeps the cost of building the string off the normal
                            // path.
                            if (CollectorSettings.Current.ChangesCollectSettings.DumpActivityRecords && Logger.IsEnabledForDebug())
                            {
                                Logger.Debug($"Sending the following activity record {activityRecordsNode.ToStringPresentation(true)}");
                            }
                            requestContainer.AddChild(activityRecordsNode);
                        }
                    }

                    // All records go in one bulk call. If it fails, nothing is reported as sent,
                    // and the caller has to treat the whole batch as failed.
                    auditArchiveWriterProxy.PutRecordsBulk(requestContainer);
                }

                Logger.Info($"{activityRecordsNodes.Count} records sent successfully to Audit Archive");
            }
            catch (Exception ex)
            {
                string backLogCleanupInstructions = null;
                Logger.Error("An error has occurred while sending records to EllaVan Core Service", ex);
                // By this point the proxy has already used up its busy retries, so a busy error
                // here means the retries ran out.
                if (auditArchiveWriterProxy.IsCoreServiceBusyError(ex))
                {
                    Logger.Warning($"EllaVan Core Service is busy, aborting attempts to send more data in this call in order to cope with the load on the {Constants.CollectorName}'s back-log");
                    backLogCleanupInstructions = AUDIT_ARCHIVE_BUSY;
                }
                var ex2 = ex as Hrx;
                // The unavailable check comes after the busy check. If both were to match, the
                // unavailable reason would win, because it overwrites the busy one.
                if (ex2 != null && ex2.ErrorCode == ERROR_AUDITDATADB_DB_NOT_AVAILABLE)
                {
                    Logger.Warning($"EllaVan Core Service database is not available, aborting attempts to send more data in this call in order to cope with the load on the {Constants.CollectorName}'s back-log");
                    backLogCleanupInstructions = AUDIT_ARCHIVE_UNAVAILABLE;
                }
                // Every failure is wrapped, not only the busy and unavailable ones. For other
                // errors the reason stays null, so no user-facing explanation goes with them.
                throw new TeamsCollectorException(ex.Message, ex, backLogCleanupInstructions);
            }
        }

        /// <summary>
        /// Coding for AuditDataDB Component ErrorDatabaseNotAvailable 
        /// </summary>
        private const int ERROR_AUDITDATADB_DB_NOT_AVAILABLE = unchecked((int)0x80040605);
    }
}
