using Ellavan.O365.Teams.Collector;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.AzureAD;
using Ellavan.O365.Teams.Common.Certificate;
using Ellavan.O365.Teams.Common.Compatibility;
using Ellavan.O365.Teams.Common.Configuration.Xml;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Proxy.RemotePowerShell;
using Ellavan.O365.Teams.Common.Security;
using Ellavan.O365.Teams.Common.SPO;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Common.Utils.Utilities;
using Ellavan.O365.Teams.SIT;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.Snapshots.Storage;
using Ellavan.O365.Teams.Changes;
using Ellavan.O365.Teams.Changes.Delivery.AuditCore;
using Ellavan.O365.Teams.AuditRunner.Workflows;

// ReSharper disable once CheckNamespace

namespace Ellavan.O365.Teams.AuditRunner
{
    /// <summary>
    /// Base for runners of the SIT audit job; its health log stays silent when SIT is off for the
    /// plan.
    /// </summary>
    public abstract class SitAuditRunner : AuditRunner
    {
        protected StatusUpdater taskStatusUpdater;

        protected override IHealthLog GetHealthLog()
        {
            return GetSilentHealthLog();
        }

        protected override IHealthLog GetHealthLog(string planName)
        {
            // When SIT or reporting is disabled, events go to a silent log instead of the regular
            // plan log.
            if (IsSitDisabled())
            {
                Logger.Info(Resources.SitDisabledMessage);
                return GetSilentHealthLog();
            }

            return base.GetHealthLog(planName);
        }

        protected override void InitializeRun(CommandLineParser parser)
        {
        }

        protected override (bool licenseIsValid, bool activityRecordsStored) OnInvalidLicense()
        {
            return (false, false);
        }

        /// <summary>
        /// Returns false when this run must be skipped because a per-collector lock is held and the
        /// run is not a scope-change run.
        /// </summary>
        protected virtual bool TryLockSitMutex(string monitoringPlainId, bool isScopeChangedRun, WorkflowHelper.COLLECTORS_SET collectorsToRun)
        {
            // The general SIT lock is held only while the per-collector locks are taken, so two
            // runs cannot interleave their lock attempts.
            using (var runningMutex = new ExclusiveAccess(ExclusiveAccess.SIT_GENERAL, monitoringPlainId, cancellationToken, true))
            {
                // Each collector set gets its own lock, so runs covering different sets do not
                // block each other.
                if((collectorsToRun & WorkflowHelper.COLLECTORS_SET.AzureAD) == WorkflowHelper.COLLECTORS_SET.AzureAD)
                {
                    runningAzureAdSitMutex = new ExclusiveAccess(ExclusiveAccess.SIT_AZUREAD, monitoringPlainId, cancellationToken);
                    if (!runningAzureAdSitMutex.TryLock())
                    {
                        // A scope-change run waits for the lock rather than being skipped, so the
                        // changed scope is always collected.
                        if (isScopeChangedRun)
                        {
                            Logger.Info(Resources.PreviouslyLaunchedRunningProcessWasNotDetected);
                            runningAzureAdSitMutex.Lock();
                        }
                        else
                        {
                            Logger.Info(Resources.SkipCurrentWorkflowBecauseAnotherInstanceOfTheWorkflowIsRunning);
                            return false;
                        }
                    }
                }

                if ((collectorsToRun & WorkflowHelper.COLLECTORS_SET.SPO) == WorkflowHelper.COLLECTORS_SET.SPO)
                {
                    // The lock object is kept in a field so it stays held after this method
                    // returns.
                    runningSpoSitMutex = new ExclusiveAccess(ExclusiveAccess.SIT_SPO, monitoringPlainId, cancellationToken);
                    if (!runningSpoSitMutex.TryLock())
                    {
                        if (isScopeChangedRun)
                        {
                            Logger.Info(Resources.PreviouslyLaunchedRunningProcessWasNotDetected);
                            runningSpoSitMutex.Lock();
                        }
                        else
                        {
                            Logger.Info(Resources.SkipCurrentWorkflowBecauseWaitingForMutex_0_IsTimedOut);
                            return false;
                        }
                    }
                }
            }            

            return true;
        }

        protected bool TryLockSitUploadMutex(string monitoringPlainId)
        {
            // The lock is kept in a field so the caller holds it after a successful try.
            runningSitUploadMutex = new ExclusiveAccess(ExclusiveAccess.SIT_UPLOAD, monitoringPlainId, cancellationToken);
            return runningSitUploadMutex.TryLock();
        }

        protected void LockSitUploadMutex(string monitoringPlainId)
        {
            runningSitUploadMutex = new ExclusiveAccess(ExclusiveAccess.SIT_UPLOAD, monitoringPlainId, cancellationToken, true);
        }

        protected override void Finish()
        {
            // A default completion code means no result was recorded, and the status is left
            // untouched.
            if (completionCode != default)
            {
                taskStatusUpdater?.Stop(completionCode, itemStatuses);
            }
        }

        protected virtual bool IsSitDisabled()
        {
            // SIT counts as disabled if either the plan flag or the report settings are off.
            return !plan.SITEnabled || !plan.ReportSettings.Enabled;
        }
    }
}
