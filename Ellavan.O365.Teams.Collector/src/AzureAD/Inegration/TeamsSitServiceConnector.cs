/*
 * Drives state-in-time collection of Teams effective policies through the Azure AD side service.
 * Each operation builds a request with CreateRequest, sends it with ProcessRequest and passes the
 * response to ProcessStatusAndErrors before reading any data. StartSitCollect and CancelSitCollect
 * bind the connector to a service session. The query methods clear the session first, then list
 * snapshot times, page through policy nodes, read the user count or read the collection result.
 * The constructor fixes one of two timing modes for the object's lifetime, and StartSitCollect
 * depends on it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Utils;
using TaskLogger = Ellavan.O365.Teams.Common.Logging.Logger;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    public class TeamsSitServiceConnector : ServiceConnectorBase
    {
        /// <summary>
        /// Wait and poll intervals are loaded only when the run is not individually scheduled, and
        /// the acceptable age only when it is; whichever set is not loaded stays TimeSpan.Zero.
        /// </summary>
        private readonly TimeSpan versionWaitInterval;
        private readonly TimeSpan versionPollInterval;
        private readonly TimeSpan versionAcceptableAge;
        private readonly bool isIndividuallyScheduledRun;

        public TeamsSitServiceConnector(string monitoringPlanID, string itemID, bool isForcedRun, bool isIndividuallyScheduledRun, CancellationToken cancellationToken) :
            base(monitoringPlanID, itemID, AzureAdService.TeamsSit, cancellationToken)
        {
            // A forced run is always treated as individually scheduled, so it takes the
            // acceptable-age branch below rather than the polling branch.
            if (isForcedRun)
            {
                isIndividuallyScheduledRun = true;
            }
            this.isIndividuallyScheduledRun = isIndividuallyScheduledRun;

            if (!isIndividuallyScheduledRun)
            {
                versionWaitInterval = isForcedRun
                                          ? CollectorSettings.Current.StateInTimeCollectSettings.AzureADServiceWaitIntervalScopeChangedRun
                                          : CollectorSettings.Current.StateInTimeCollectSettings.AzureADServiceWaitIntervalScheduledRun;

                versionPollInterval =
                    CollectorSettings.Current.StateInTimeCollectSettings.AzureADServicePollInterval;
                TaskLogger.Info($"TeamsSitServiceConnector waitInterval={versionWaitInterval}, pollInterval={versionPollInterval}");
            }
            else
            {
                versionAcceptableAge =
                    CollectorSettings.Current.StateInTimeCollectSettings.AzureADSnapshotAcceptableAge;
                TaskLogger.Info($"TeamsSitServiceConnector isForcedRun={isForcedRun}, versionAcceptableAge={versionAcceptableAge}");
            }
        }

        #region StartSitCollect

        public void StartSitCollect(Guid? serviceSession, Func<bool> onRequestIssued)
        {
            TaskLogger.Info("TeamsSitServiceConnector.StartSitCollect");
            SetSession(serviceSession);

            // The request is created outside the try block, so the finally below only runs once
            // creation has succeeded.
            var reqData = CreateRequest(AzureAdRequestAction.TsafGetEffectivePoliciesSit, apiVersion.TsafVersion);
            try
            {
                reqData.SetAttribute(AzureAdRequestAttribute.StateInTime, true);

                // Shared by both modes: sends the request and calls onRequestIssued after the
                // response arrives but before status checking, until the callback returns true.
                // Clearing it then stops it from being called again on later retries.
                void Do()
                {
                    using (var resData = ProcessRequest(reqData))
                    {
                        if (onRequestIssued != null && onRequestIssued())
                        {
                            onRequestIssued = null;
                        }

                        ProcessStatusAndErrors(reqData, resData);
                    }
                }

                if (isIndividuallyScheduledRun)
                {
                    // In this mode the callback is dropped, so it is never invoked.
                    onRequestIssued = null;
                    // The timeout is the acceptable snapshot age in milliseconds, with a floor of
                    // five minutes: an age of 10 minutes gives 600000, and an age of 2 minutes
                    // gives 300000.
                    reqData.SetAttribute(AzureAdRequestAttribute.RequestTimeout, (int)Math.Max(300000D, versionAcceptableAge.TotalMilliseconds));
                    Do();
                }
                else
                {
                    // Passes a predicate matching only ServiceBusyException, a count of wait /
                    // max(1, poll/2) and a delay equal to the poll interval with multiplier 1. For
                    // example, a 30-minute wait (1800000 ms) and a 60-second poll give 1800000 /
                    // 30000 = 60, with a delay of 60000 ms.
                    var retryHelper = new RetryHelper(ex => ex is ServiceBusyException,
                        (int)(versionWaitInterval.TotalMilliseconds / Math.Max(1D, versionPollInterval.TotalMilliseconds / 2D)),
                        (int)versionPollInterval.TotalMilliseconds, delayMultiplier: 1);
                    // Each attempt times out after half the poll interval, at least 1 ms, so a
                    // 60-second poll gives 30000 ms per request.
                    reqData.SetAttribute(AzureAdRequestAttribute.RequestTimeout, (int)Math.Max(1D, versionPollInterval.TotalMilliseconds / 2D));
                    retryHelper.Execute(Do, cancellationToken, AzureAdRequestAction.TsafGetEffectivePoliciesSit);
                }
            }
            finally
            {
                reqData?.Dispose();
            }
        }

        #endregion

        #region CancelSitCollect

        /// <summary>
        /// Cancels the collection bound to the given session, which must be the session used to
        /// start it.
        /// </summary>
        public void CancelSitCollect(Guid serviceSession)
        {
            TaskLogger.Info("TeamsSitServiceConnector.CancelSitCollect");
            SetSession(serviceSession);

            using (var reqData = CreateRequest(AzureAdRequestAction.TsafCancelGetEffectivePolicies, apiVersion.TsafVersion))
            using (var resData = ProcessRequest(reqData))
            {
                ProcessStatusAndErrors(reqData, resData);
            }
        }
        #endregion

        #region GetSitSessions

        /// <summary>
        /// Lazy iterator: the session is cleared and requests are sent only when enumeration
        /// starts, and each page is requested only after the previous page's times have all been
        /// consumed. Without from, no Since attribute is sent.
        /// </summary>
        public IEnumerable<DateTime> GetSitSessions(DateTime? from)
        {
            ClearSession();
            bool hasMore;
            using (var reqData = CreateRequest(AzureAdRequestAction.TsafWaitGetEffectivePolicies, apiVersion.TsafVersion))
            {
                if (from != null)
                {
                    reqData.SetAttribute(AzureAdRequestAttribute.Since, DateTimeUtil.ToISO(from.Value));
                }

                TaskLogger.Info($"TeamsSitServiceConnector.GetSitSessions: waiting for session with version to {from}...");
                string resumeOffset = null;
                // The same request object is resent for every page, so ProcessCookie receives it
                // together with the resume offset to carry paging state into the next call. Paging
                // stops when EntitiesOverflow is false.
                do
                {
                    using (var resData = ProcessRequest(reqData))
                    {
                        ProcessStatusAndErrors(reqData, resData);

                        using (var wi = resData.GetChildByName(AzureAdResponseAttribute.versionInfo))
                        {
                            TaskLogger.Info("TeamsSitServiceConnector.GetSitSessions: version info: " + wi.ToStringPresentation(true));
                            hasMore = wi.GetAttributeBool(AzureAdResponseAttribute.EntitiesOverflow);
                            ProcessCookie(reqData, wi, AzureAdResponseAttribute.ResumeTimeOffset, ref resumeOffset);

                            // The version info holds groups of session nodes, and every session
                            // node in every group yields its EffectivePoliciesTime parsed from ISO
                            // text.
                            var groupCount = wi.GetChildCount();
                            for (uint i = 0; i < groupCount; ++i)
                            {
                                var sessionGroup = wi.Children[i];
                                var sessionCount = sessionGroup.GetChildCount();
                                for (uint j = 0; j < sessionCount; j++)
                                {
                                    var sessionNode = sessionGroup.Children[j];
                                    yield return DateTimeUtil.FromISO(sessionNode.GetAttributeString(AzureAdRequestAttribute.EffectivePoliciesTime));
                                }
                            }
                        }
                    }
                } while (hasMore);
            }
        }
        #endregion

        #region GetSitObjects

        /// <summary>
        /// Lazy iterator that pages through the policy nodes of the snapshot taken at sessionTime,
        /// with the page size taken from the collector's batch-size setting.
        /// </summary>
        public IEnumerable<IACNode> GetSitObjects(DateTime sessionTime)
        {
            ClearSession();
            bool hasMore;
            string resumeOffset;
            using (var reqData = CreateRequest(AzureAdRequestAction.TsafGetEffectivePoliciesByTimeSnapshotSit, apiVersion.TsafVersion))
            {
                reqData.SetAttribute(AzureAdRequestAttribute.ObjectsBatchSize, CollectorSettings.Current.StateInTimeCollectSettings.AzureADServiceBatchSize);
                reqData.SetAttribute(AzureAdRequestAttribute.SnapshotTime, DateTimeUtil.ToISO(sessionTime));
                TaskLogger.Info($"TeamsSitServiceConnector.GetSitObjects: requesting for session={sessionTime}...");

                resumeOffset = null;
                do
                {
                    // Checked before every page, so cancellation takes effect between pages and
                    // not in the middle of yielding one.
                    cancellationToken.ThrowIfCancellationRequested();

                    using (var resData = ProcessRequest(reqData))
                    {
                        ProcessStatusAndErrors(reqData, resData);
                        using (var rsp = resData.GetChildByName(AzureAdResponseAttribute.versionReq))
                        {
                            TaskLogger.Info("TeamsSitServiceConnector.GetSitObjects: " + rsp.ToStringPresentation(false));
                            hasMore = rsp.GetAttributeBool(AzureAdResponseAttribute.EntitiesOverflow);
                            ProcessCookie(reqData, rsp, AzureAdResponseAttribute.ResumeTimeOffset, ref resumeOffset);

                            var rspChildCount = rsp.GetChildCount();
                            TaskLogger.Info($"TeamsSitServiceConnector.GetSitObjects: rspChildCount={rspChildCount}");
                            // Yields each direct child of the versionReq node as it arrives, with
                            // no transformation.
                            for (uint i = 0; i < rspChildCount; ++i)
                            {
                                var effectivePolicyUser = rsp.Children[i];
                                yield return effectivePolicyUser;
                            }
                        }
                    }
                } while (hasMore);
            }
        }

        #endregion

        #region GetSnapshotCollectionResult

        /// <summary>
        /// Reads the outcome of the state-in-time collection from the CommandResultNode of the
        /// response. The result is null when that node has no SnapshotCollectionCommand child.
        /// </summary>
        public SnapshotCollectionResult GetSnapshotCollectionResult()
        {
            ClearSession();

            using (var reqData = CreateRequest(AzureAdRequestAction.GetSitCollectionResult, apiVersion.TsafVersion))
            {
                var message = "TeamsSitServiceConnector.GetSnapshotCollectionResult when snapshot is completed...";
                TaskLogger.Info(message);

                using (var resData = ProcessRequest(reqData))
                {
                    ProcessStatusAndErrors(reqData, resData);

                    using (var rdNode = resData.GetChildByName(AzureAdResponseAttribute.CommandResultNode))
                    {
                        TaskLogger.Info("TeamsSitServiceConnector.GetSnapshotCollectionResult = " + rdNode.ToStringPresentation(true));
                        return ParseSnapshotCollectionResult(rdNode);
                    }
                }
            }
        }

        /// <summary>
        /// Status is parsed by name from the command node; session time and description come from
        /// the same node. Error records come from ErrorList, a sibling under responseData, not from
        /// the command node.
        /// </summary>
        public SnapshotCollectionResult ParseSnapshotCollectionResult(IACNode responseData)
        {
            var dataRef = responseData.CheckChildByName(AzureAdResponseAttribute.SnapshotCollectionCommand);
            if (dataRef == null)
            {
                return null;
            }

            var collectionResult = new SnapshotCollectionResult();
            try
            {
                // Enum.Parse throws on a missing or unrecognised status text. The exception is
                // logged, parsing continues, and StatusValue keeps whatever
                // SnapshotCollectionResult initialises it to.
                collectionResult.StatusValue =
                    (SnapshotCollectionResult.Status)Enum.Parse(typeof(SnapshotCollectionResult.Status), dataRef.GetAttributeString(AzureAdResponseAttribute.Status));
            }
            catch (Exception ex)
            {
                TaskLogger.Warning("SnapshotCollectionResult.Status will be Unknown. Error: " + ex.Message);
            }

            collectionResult.SessionTime = DateTimeUtil.FromISO(dataRef
                .GetAttributeString(AzureAdRequestAttribute.EffectivePoliciesTime));
            collectionResult.Description = dataRef.GetAttributeString(AzureAdResponseAttribute.Description);

            var errorList = responseData.CheckChildByName(AzureAdResponseAttribute.ErrorList);
            if (errorList != null)
            {
                // Each child of the error list becomes one service record, in order.
                var childCount = errorList.GetChildCount();
                TaskLogger.Info($"TeamsSitServiceConnector.ParseSnapshotCollectionResult: error count={childCount}");
                for (uint i = 0; i < childCount; ++i)
                {
                    var errorNode = errorList.Children[i];
                    collectionResult.ServiceRecords.Add(CreateServiceRecord(errorNode));
                }
            }

            return collectionResult;
        }

        #endregion

        #region GetEnabledUsersCount

        /// <summary>
        /// Returns the UserCount attribute of the snapshot at sessionTime, or null when the
        /// response does not carry that attribute.
        /// </summary>
        public int? GetEnabledUsersCount(DateTime sessionTime)
        {
            ClearSession();
            using (var reqData = CreateRequest(AzureAdRequestAction.TsafGetUserCount, apiVersion.TsafVersion))
            {
                reqData.SetAttribute(AzureAdRequestAttribute.SnapshotTime, DateTimeUtil.ToISO(sessionTime));
                var dbgMessage = $"TeamsSitServiceConnector.GetEnabledUsersCount for {sessionTime} ...";
                TaskLogger.Info(dbgMessage);

                cancellationToken.ThrowIfCancellationRequested(); //Handle user-initiated canceling here, just in case
                using (var resData = ProcessRequest(reqData))
                {
                    ProcessStatusAndErrors(reqData, resData);

                    using (var sessionInfo = resData.GetChildByName(AzureAdResponseAttribute.versionReq))
                    {
                        TaskLogger.Info("TeamsSitServiceConnector.GetEnabledUsersCount = " + sessionInfo.ToStringPresentation(false));
                        var attUserCount = sessionInfo.CheckAttribute(AzureAdRequestAttribute.UserCount);

                        if (attUserCount != null)
                        {
                            return attUserCount.GetInt32();
                        }
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
