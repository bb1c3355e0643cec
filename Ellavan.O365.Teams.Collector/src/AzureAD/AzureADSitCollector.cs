namespace Ellavan.O365.Teams.Collector.AzureAD
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using AuditCore;

    using Common;
    using Common.Licenses;
    using Common.Logging;
    using HealthLog = Common.Logging.HealthLog;
    using Common.Utils;
    using Common.Utils.Extensions;

    using Inegration;

    /// <summary>
    /// SIT implementation of logic for Azure AD Collector.
    /// </summary>
    /// <seealso cref="Ellavan.O365.Teams.Collector.AzureAD.AzureADCollectorBase"/>
    /// <remarks>Async-based implementation injects code into <see cref="CollectorBase"/> workflow. It is required due to the differences in internals
    /// of SIT collection and changes collection. E.g., SIT collection requires another connector, as well as JSON files are placed in the working folder.
    /// Also, we need to obtain all data at once.
    /// </remarks>
    public class AzureADSitCollector : AzureADCollectorBase, ISitCollector, ICommonCollector
    {
        /// <summary>
        /// The service error code reported when a collection is already in progress.
        /// </summary>
        private const int CollectionInProgressErrorCode = -2146233083;

        /// <summary>
        /// Holds the service session ID from the start of a SIT collection until the service has
        /// taken it, so a run that dies in between is resumed by the next one.
        /// </summary>
        private const string SitLockFileName = "SitCollection.lock";

        /// <summary>
        /// The SIT Name for Azure AD Collector.
        /// </summary>
        private readonly string internalCollectorName = StringResources.EllavanTeamsDiscoveryCollectorName;

        /// <summary>
        /// The connector.
        /// </summary>
        protected readonly TeamsSitServiceConnector connector;

        /// <summary>
        /// The session creator.
        /// </summary>
        private readonly Action<Session, IEnumerable<IACNode>, HealthLog.IHealthLog> sessionCreator;

        /// <summary>
        /// The values indicates that collector will run separately.
        /// </summary>
        private readonly bool individuallyScheduledRun;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureADSitCollector"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="workingFolder">The working folder.</param>
        /// <param name="sessionCreator">The session creator.</param>
        /// <param name="individuallyScheduledRun">Collector is scheduled to run separately from other scheduled activity.</param>
        public AzureADSitCollector(SingleItemCollectorContext context, string workingFolder, Action<Session, IEnumerable<IACNode>, HealthLog.IHealthLog> sessionCreator, bool individuallyScheduledRun)
            : base(context, workingFolder, isSit: true)
        {
            // Orphaned session folders are removed before the connector is created or any session
            // is obtained.
            SessionHelper.RemoveOrphanedSessions(workingFolder);

            this.connector = new TeamsSitServiceConnector(this.context.MonitoringPlanId, this.context.ScopeItem.ItemId, this.context.IsForcedRun, individuallyScheduledRun, this.context.CancellationToken);

            if (!individuallyScheduledRun)
            {
                Logger.Info("AD session will be used if local SIT snapshot is outdated in accordance with AD session collection rate" +
                            $"({CollectorSettings.Current.StateInTimeCollectSettings.AzureADSitServiceSessionAcceptableAge}), an Azure AD snapshot was obtained earlier " +
                            $"({CollectorSettings.Current.StateInTimeCollectSettings.AzureADSnapshotAcceptableAge}), or Monitoring Plan is scheduled to run immediately.");
            }
            else
            {
                // An individually scheduled run is always treated as forced. This overrides
                // isForcedRun from the base class.
                this.isForcedRun = true;
            }

            this.sessionCreator = sessionCreator;
            this.individuallyScheduledRun = individuallyScheduledRun;
        }

        /// <summary>
        /// Gets the name of the collector.
        /// </summary>
        /// <value>
        /// The name of the collector.
        /// </value>
        public string CollectorName => this.internalCollectorName;

        /// <summary>
        /// Gets the available session.
        /// </summary>
        /// <returns>
        /// Time of the session
        /// </returns>
        /// <remarks>If session collection is currently in progress, then this method will wait until it finish, and return a newly obtained available session.</remarks>
        public DateTime? GetAvailableSession()
        {
            return this.GetAvailableSession(true);
        }

        /// <summary>
        /// Gets the time of the session to collect, or <c>null</c> when the local snapshot is still
        /// current. Otherwise starts (or resumes, through the session ID left in the lock file) the
        /// service's SIT collection and waits for a service session newer than the local snapshot.
        /// </summary>
        /// <param name="checkSnapshotExists">If set, only local sessions that hold a snapshot count.</param>
        /// <returns>Time of the session</returns>
        public virtual DateTime? GetAvailableSession(bool checkSnapshotExists)
        {
            var settings = CollectorSettings.Current.StateInTimeCollectSettings;
            DateTime? localSession = SessionHelper.GetSessions(this.workingFolder, this.dateTimeConverter, checkSnapshotExists)
                .Where(t => t != default(DateTime)).Select(t => (DateTime?)t).FirstOrDefault();

            if (!this.isForcedRun && localSession != null && DateTime.UtcNow - localSession.Value < settings.AzureADSitServiceSessionAcceptableAge)
            {
                Logger.Info($"Local SIT snapshot of {localSession.Value} is current, no AD session is needed.");
                return null;
            }

            string tempLockFilePath = Path.Combine(this.workingFolder, SitLockFileName);
            Guid? sessionId = FileUtil.SafeReadTextFile(tempLockFilePath, text => Guid.TryParse(text.Trim(), out Guid id) ? id : (Guid?)null, complain: false);

            try
            {
                if (!this.StartSitCollection(sessionId, tempLockFilePath))
                {
                    return null;
                }

                try
                {
                    DateTime? serviceSession = this.connector.GetSitSessions(localSession)
                        .Where(t => localSession == null || t > localSession.Value)
                        .Select(t => (DateTime?)t).Max();

                    Logger.Info(serviceSession == null ? "No new AD session is available." : $"AD session to collect: {serviceSession.Value}");
                    return serviceSession;
                }
                catch (OperationCanceledException)
                {
                    Guid? started = sessionId ?? this.connector.GetSessionId();
                    if (started != null)
                    {
                        this.CancelSitCollection(started.Value);
                    }

                    throw;
                }
            }
            catch (ServiceBusyException ex)
            {
                string message = Common.Properties.Resources.UnableToCollectSit.AsFormat(ex.Message);
                this.healthLog.WriteEvent(HealthLog.Events.CommonWarningEvent(message));
                throw new HandledTeamsCollectorException(false);
            }
            catch (ServiceException ex)
            {
                throw HandleServiceException(this.healthLog, ex, true);
            }
        }

        /// <summary>
        /// Obtains the <see cref="Session" /> to collect.
        /// </summary>
        /// <param name="sessionTime">The time of session to collect.</param>
        public virtual void ObtainSession(DateTime sessionTime)
        {
            this.session = this.CreateTempSession(sessionTime);

            Logger.Info($"Start feeding snapshot for the session {this.session.Time}...");

            // isSit is passed as true, so service failures while nodes are read are reported as
            // SIT collection errors.
            var objectsForRecord = new AuditNodeEnumerator(this.connector.GetSitObjects(this.session.Time), this.healthLog, true);

            this.sessionCreator(this.session, objectsForRecord, this.healthLog);
        }

        /// <summary>
        /// Signals that collection of session data has finished.
        /// </summary>
        /// <param name="success">If set to <c>true</c> then no errors have happened during execution; otherwise, <c>false</c>.</param>
        /// <returns>
        /// <see cref="CompletionCode" />, indicating whether errors were encountered during collection and whether they were fatal.
        /// </returns>
        /// <exception cref="System.Exception">Failed to obtain the snapshot diagnostics.</exception>
        public CompletionCode Finish(bool success)
        {
            var completionCode = CompletionCode.Success;

            try
            {
                // A null result is turned into an exception. The catch below logs it and keeps
                // completionCode as Success, so the session is still finished with the caller's
                // success flag.
                var snapshotCollectionResult = this.connector.GetSnapshotCollectionResult() ?? throw new Exception("Failed to obtain the snapshot diagnostics.");

                if (!snapshotCollectionResult.StatusValue.HasValue)
                {
                    Logger.Info("Failed to obtain the snapshot diagnostics.");
                }
                else if (snapshotCollectionResult.StatusValue.Value == SnapshotCollectionResult.Status.Completed
                         || ((this.session != null) && (this.session.Time != snapshotCollectionResult.SessionTime)))
                {
                    Logger.Info("No issues.");
                }
                else
                {
                    // Any other non-success status leaves completionCode as Success, and the
                    // service records then decide the outcome.
                    if (snapshotCollectionResult.StatusValue.Value == SnapshotCollectionResult.Status.Failed)
                    {
                        completionCode = CompletionCode.Error;
                    }
                    else if (snapshotCollectionResult.StatusValue.Value == SnapshotCollectionResult.Status.CompletedPartially)
                    {
                        completionCode = CompletionCode.Warning;
                    }
                }

                var currentCode = this.LogServiceRecords(snapshotCollectionResult.ServiceRecords, out _);

                // A Failed or CompletedPartially status takes priority over the record-based code.
                // Only a Success status lets the records set the result.
                if (completionCode == CompletionCode.Success)
                {
                    completionCode = currentCode;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Common.Properties.Resources.FailedToObtainDiagnostics, ex);
            }

            // Finish runs even when diagnostics fail. A success of false keeps the session open
            // and removes no older sessions.
            this.Finish(this.connector, success);

            return completionCode;
        }

        /// <summary>
        /// Creates the temporary <see cref="Session" />.
        /// </summary>
        /// <param name="sessionTime">The time of session to collect.</param>
        /// <returns>
        /// Temporary session.
        /// </returns>
        protected Session CreateTempSession(DateTime sessionTime)
        {
            // This assigns this.session as a side effect as well as returning it, so callers that
            // assign the result again see the same value.
            this.session = SessionHelper.CreateTempSession(sessionTime, this.workingFolder, this.dateTimeConverter);

            Logger.Info("SIT session is written to disk under: " + this.session.Folder);

            return this.session;
        }

        /// <summary>
        /// Starts the SIT collection.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="tempLockFilePath">The temporary lock file path.</param>
        /// <returns>Value, indicating whether initialization phase is successful.</returns>
        /// <exception cref="ServiceBusyException">Thrown in case server is busy.</exception>
        /// <exception cref="ServiceException">Special treatment of return codes will be done if this exception is raised.</exception>
        private bool StartSitCollection(Guid? sessionId, string tempLockFilePath)
        {
            bool result = true;

            try
            {
                this.connector.StartSitCollect(sessionId, () =>
                {
                    // The lock file gets the session ID only when this call started a new service
                    // session. A resumed session, with sessionId supplied, writes nothing.
                    if (!sessionId.HasValue)
                    {
                        Guid? newSessionId = this.connector.GetSessionId();

                        if (newSessionId != null)
                        {
                            Logger.Info($"SIT session collection has started: {this.connector.GetSessionId()}. Writing our session ID to the temporary lock file ({tempLockFilePath})...");

                            newSessionId = this.connector.GetSessionId();

                            // Returning false from the callback reports that the session ID could
                            // not be written to the lock file.
                            if (!FileUtil.SafeWriteFile(tempLockFilePath, newSessionId.ToString(), $"to write SIT session ID, which started: {newSessionId}"))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                });
            }
            catch (ServiceBusyException)
            {
                Logger.Info("Failed to start the SIT collection. All our attempts are failed. Another instance is already running, but we failed to detect this, because it hasn't " +
                            "unlocked the lock file, or deleted stale one, between our attempts to obtain the lock.");

                result = false;
                // result is set before rethrowing, so the finally block keeps the lock file when
                // the service is busy.
                throw;
            }
            catch (ServiceException ex)
            {
                // A collection already in progress is not treated as a failure. The method returns
                // true and the lock file is deleted.
                if (ex.ErrorInfo.Code == CollectionInProgressErrorCode)
                {
                    Logger.Info("Another instance is already running...");
                }
                else
                {
                    if (sessionId == null)
                    {
                        // Other service errors are rethrown only for a new session. For an
                        // existing sessionId they are logged, and the method still returns true.
                        throw;
                    }

                    Logger.Verbose("Cleaning up after failed SIT initialization: " + ex.Message);
                }
            }
            finally
            {
                if (result)
                {
                    Logger.Info("Removing temporary lock-file after successful service initialization...");
                    FileUtil.SafeDeleteFile(tempLockFilePath, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Cancels the SIT collection.
        /// </summary>
        /// <param name="serviceSid">Service identifier.</param>
        private void CancelSitCollection(Guid serviceSid)
        {
            try
            {
                this.connector.CancelSitCollect(serviceSid);
            }
            catch (ServiceException ex)
            {
                // The in-progress code is ignored silently on cancel. Any other exception is only
                // logged, so cancel never throws.
                if (ex.ErrorInfo.Code != CollectionInProgressErrorCode)
                {
                    Logger.Warning($"Call to cancel SIT collection with Service Session ID: '{serviceSid}' has failed with a server exception: '{ex.Message}'. This is could happen " +
                                   "due to our initialization has died before the Service Session has been closed.");
                }
            }
            catch (Exception ex)
            {
                Logger.Info($"Cancel SIT collection with Service Session ID: '{serviceSid}' has failed with the error: '{ex.Message}'.");
            }
        }
    }
}
