namespace Ellavan.O365.Teams.Collector.AzureAD
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using AuditCore;
    using Changes;
    using Common;
    using Common.Logging;
    using Common.Logging.HealthLog;
    using HealthLog = Common.Logging.HealthLog;
    using Common.Properties;
    using Common.Utils;
    using Common.Utils.Extensions;
    using Inegration;

    /// <summary>
    /// Basic implementation of logic to interact with Configuration Service to obtain Azure AD Collector sessions.
    /// </summary>
    /// <seealso cref="Ellavan.O365.Teams.Collector.CollectorBase" />
    public abstract class AzureADCollectorBase : CollectorBase
    {
        /// <summary>
        /// Holds every service record message already written to the health log by this instance,
        /// so a message repeated across records or calls to LogServiceRecords is reported once.
        /// </summary>
        private readonly HashSet<string> warningMessagesAlreadyWritten = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureADCollectorBase"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="workingFolder">The working folder.</param>
        /// <param name="isSit">If set to <c>true</c> then SIT snapshot is collected.</param>
        protected AzureADCollectorBase(SingleItemCollectorContext context, string workingFolder, bool isSit)
            : base(context, workingFolder, isSit)
        {
        }

        /// <summary>
        /// Orders to clean up session as task for Configuration Service have already completed.
        /// </summary>
        public void CleanUp()
        {
        }

        /// <summary>
        /// Finishes the specified connector.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="closeSession">if set to <c>true</c> then delete Configuration Service session and consider collection as complete; otherwise,
        /// consider collection as not complete.</param>
        /// <exception cref="HandledTeamsCollectorException">Exception will be thrown in case incomplete collection.</exception>
        protected void Finish(Inegration.ServiceConnectorBase connector, bool closeSession)
        {
            Logger.Info($"AD session state will be closed: {closeSession}");

            // When closeSession is false nothing is closed or removed, and the previous session
            // folders stay on disk.
            if (closeSession)
            {
                try
                {
                    if (session == null)
                    {
                        Logger.Warning("AD session is not available, nothing to close.");
                    }
                    else
                    {
                        // The session is replaced by the value FinishSession returns, so later
                        // steps use that session's folder.
                        session = SessionHelper.FinishSession(session);

                        Logger.Info("AD session is closed: " + session.Folder);
                    }
                }
                catch (Exception ex)
                {
                    // If the exception came from FinishSession, session is still the open session
                    // here. A session set to null by FinishSession would make this line throw
                    // instead.
                    Logger.Warning("Error while requesting " + session.Name + " session state to finish.", ex);
                    // A SIT run reports the failure as an error and a changes run reports it as a
                    // warning. The exception flag follows the same split.
                    string messageTemplate = isSit ? Resources.ErrorsCreatingSnapshot : Resources.FailedToProcessChanges;
                    string message = messageTemplate.AsFormat($"Session: '{session.Folder}'. Exception: {ex.Message}");
                    healthLog.WriteEvent(isSit ? HealthLog.Events.CommonErrorEvent(message) : HealthLog.Events.CommonWarningEvent(message));
                    throw new HandledTeamsCollectorException(isSit);
                }

                // Previous sessions are removed only after a session finishes without an
                // exception. A failure above throws before this point.
                if (session != null)
                {
                    // Clean up after the successfully obtained session
                    SessionHelper.RemovePreviousSessions(workingFolder, session, dateTimeConverter, true);
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="ServiceException" />.
        /// </summary>
        /// <param name="healthLog">The health log.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="isSit">If set to <c>true</c> then SIT snapshot is collected.</param>
        /// <returns>Handled exception to be thrown.</returns>
        /// <remarks>If <paramref name="ex"/> can be treated as critical, then error message will be added to collector
        /// log file. Otherwise, it will be treated as a warning.</remarks>
        protected static HandledTeamsCollectorException HandleServiceException(IHealthLog healthLog, ServiceException ex, bool isSit)
        {
            string message = isSit
                ? Resources.UnableToCollectSit.AsFormat(ex.Message)
                : Resources.UnableToProcessChanges.AsFormat(ex.Message);
            // Criticality comes from the service's error info, and the same flag is passed to the
            // returned exception. The caller must throw the result, because this method only
            // builds it.
            HealthLog.EventInfo eventInfo = ex.ErrorInfo.IsCritical ? HealthLog.Events.CommonErrorEvent(message) : HealthLog.Events.CommonWarningEvent(message);

            healthLog.WriteEvent(eventInfo);
            Logger.Error(ex);

            return new HandledTeamsCollectorException(ex.ErrorInfo.IsCritical);
        }

        /// <summary>
        /// Writes status records to the <see cref="ICommonCollector" /> log.
        /// </summary>
        /// <param name="serviceRecords">The service records to log.</param>
        /// <param name="isDuplicatedItemDetected">If set to <c>true</c> then <c>Service Record</c> presence indicates that item has duplicates.</param>
        /// <returns>A <see cref="CompletionCode" />, based on the highest status code in the <paramref name="serviceRecords" />.</returns>
        protected CompletionCode LogServiceRecords(IEnumerable<ServiceRecord> serviceRecords, out bool isDuplicatedItemDetected)
        {
            // The first pass stops at the first record whose error code is a GUID other than this
            // scope item's ID. It then reports that record as a duplicated item and returns Error
            // without logging any other records.
            ServiceRecord lastRecord = default(ServiceRecord);
            CompletionCode completionCode = CompletionCode.Success;
            isDuplicatedItemDetected = false;

            foreach (ServiceRecord record in serviceRecords)
            {
                lastRecord = record;

                // A record whose error code parses as a GUID carries an item ID rather than a
                // status. A GUID equal to the scope item's own ID is ignored here.
                if (Guid.TryParse(lastRecord.ErrorCode, out Guid itemGuid))
                {
                    // new Guid throws FormatException if the scope item ID is not a GUID. This
                    // happens only once some record has a GUID error code.
                    if (!itemGuid.Equals(new Guid(context.ScopeItem.ItemId)))
                    {
                        isDuplicatedItemDetected = true;
                        Logger.Info($"SIT '{itemGuid}' duplicates of AAD settings detected");
                        healthLog.WriteEvent(HealthLog.Events.CommonErrorEvent(Resources.AzureADCollectorMessage.AsFormat(lastRecord.Message)));
                        return CompletionCode.Error;
                    }
                }
            }

            // serviceRecords is enumerated twice, so a lazy sequence from the caller is evaluated
            // twice.
            foreach (ServiceRecord record in serviceRecords)
            {
                if (Guid.TryParse(record.ErrorCode, out Guid itemGuid))
                {
                    Logger.Debug("SIT specific: Skipping record with Guid code: " + record.Message);
                    continue;
                }

                // HashSet.Add returns false for a message already seen, even one seen in an
                // earlier call, so that record is skipped.
                if (!warningMessagesAlreadyWritten.Add(record.Message))
                {
                    Logger.Debug("SIT specific: Skipping duplicated message: " + record.Message);
                    continue;
                }

                string message = Resources.AzureADCollectorMessage.AsFormat(record.Message);
                switch (record.StatusValue)
                {
                    case ServiceRecord.Status.Warning:
                        healthLog.WriteEvent(HealthLog.Events.CommonWarningEvent(message));
                        // CompletionCode is combined with bitwise OR, so warnings and errors from
                        // several records build up in one code rather than one replacing the
                        // other.
                        completionCode |= CompletionCode.Warning;
                        break;
                    case ServiceRecord.Status.Error:
                    case ServiceRecord.Status.CriticalError:
                        healthLog.WriteEvent(HealthLog.Events.CommonErrorEvent(message));
                        completionCode |= CompletionCode.Error;
                        break;
                    // Information records are neither logged nor allowed to change the completion
                    // code.
                    case ServiceRecord.Status.Information:
                        break;
                }
            }

            return completionCode;
        }

        /// <summary>
        /// Wraps the nodes obtained from the service and turns collection failures into handled collector exceptions.
        /// </summary>
        internal sealed class AuditNodeEnumerator : IEnumerator<IACNode>, IDisposable, IEnumerator, IEnumerable<IACNode>, IEnumerable
        {
            private readonly bool isSit;
            private readonly IHealthLog healthLog;
            private readonly IEnumerator<IACNode> nodes;
            private IACNode current;

            /// <summary>
            /// Initializes a new instance of the <see cref="AuditNodeEnumerator"/> class.
            /// </summary>
            /// <param name="nodes">The nodes to enumerate.</param>
            /// <param name="healthLog">The health log.</param>
            /// <param name="isSit">If set to <c>true</c> then SIT snapshot is collected.</param>
            public AuditNodeEnumerator(IEnumerable<IACNode> nodes, IHealthLog healthLog, bool isSit)
            {
                this.isSit = isSit;
                this.healthLog = healthLog;
                this.nodes = nodes.GetEnumerator();
            }

            /// <summary>
            /// Gets the current node.
            /// </summary>
            public IACNode Current => this.current;

            /// <summary>
            /// The non-generic Current returns the same node as the typed Current.
            /// </summary>
            object IEnumerator.Current => this.Current;

            /// <summary>
            /// Advances to the next node.
            /// </summary>
            /// <returns><c>true</c> if a node is available; otherwise, <c>false</c>.</returns>
            public bool MoveNext()
            {
                // Only errors raised while the source advances are turned into
                // HandledTeamsCollectorException. Consumers see a handled exception, already
                // written to the health log, instead of the raw service error.
                try
                {
                    if (this.nodes.MoveNext())
                    {
                        this.SetCurrent(this.nodes.Current);
                        return true;
                    }

                    return false;
                }
                catch (ServiceException ex)
                {
                    throw HandleServiceException(this.healthLog, ex, this.isSit);
                }
                catch (Hrx ex)
                {
                    string message = this.isSit
                        ? Resources.UnableToCollectSit.AsFormat("Audit processing error: " + ex.Message)
                        : Resources.UnableToProcessChanges.AsFormat("Audit processing error: " + ex.Message);
                    this.healthLog.WriteEvent(HealthLog.Events.CommonErrorEvent(message));
                    Logger.Error(ex);
                    // Audit processing errors are always treated as critical (true), whatever
                    // isSit is.
                    throw new HandledTeamsCollectorException(true);
                }
            }

            /// <summary>
            /// Does nothing, as the enumeration cannot be restarted.
            /// </summary>
            public void Reset()
            {
            }

            /// <summary>
            /// Returns this enumerator.
            /// </summary>
            /// <returns>The enumerator.</returns>
            public IEnumerator<IACNode> GetEnumerator()
            {
                // The enumerable and its enumerator are one object. The source is single-pass, so
                // enumerating it again continues from the current position rather than restarting.
                return this;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            /// <summary>
            /// Does nothing.
            /// </summary>
            public void Dispose()
            {
            }

            private void SetCurrent(IACNode node)
            {
                this.current = node;
            }
        }
    }
}
