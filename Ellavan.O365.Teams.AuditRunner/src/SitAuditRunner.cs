/*
 * Runs SIT audit tasks on top of AuditRunner. Health logging is silenced when no plan name is
 * given, or when the loaded plan has SIT or reporting switched off. An invalid license stops the
 * run without reporting an expiry. Derived runners call TryLockSitMutex before collecting and the
 * upload-mutex methods before uploading, and every mutex is keyed by the plan ID.
 */
using System.Linq;
using Ellavan.O365.Teams.Collector;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.SIT;
using Ellavan.O365.Teams.Snapshots;
using Ellavan.O365.Teams.Changes;
using Ellavan.O365.Teams.Changes.Delivery.AuditCore;
using Ellavan.O365.Teams.AuditRunner.Workflows;
using Ellavan.O365.Teams.AuditRunner.Properties;

// ReSharper disable once CheckNamespace

namespace Ellavan.O365.Teams.AuditRunner
{
    public abstract class SitAuditRunner : AuditRunner
    {
        /// <summary>
        /// Stopped in Finish; it may be null, hence the null-conditional call there.
        /// </summary>
        protected StatusUpdater taskStatusUpdater;

        /// <summary>
        /// A SIT task; its arguments are the process's (the plan ID first).
        /// </summary>
        protected SitAuditRunner()
            : base(AuditTaskType.Sit, System.Environment.GetCommandLineArgs().Skip(1).ToArray())
        {
        }

        protected override IHealthLog GetHealthLog()
        {
            return GetSilentHealthLog();
        }

        protected override IHealthLog GetHealthLog(string planName)
        {
            // The null check guards IsSitDisabled, which dereferences plan; with no plan loaded
            // the base health log is used.
            if (plan != null && IsSitDisabled())
            {
                Logger.Info(Resources.SitDisabledMessage);
                return GetSilentHealthLog();
            }

            return base.GetHealthLog(planName);
        }

        protected override void InitializeRun(CommandLineParser parser)
        {
        }

        /// <summary>
        /// Tells the base runner to stop and not to report an expired license.
        /// </summary>
        protected override (bool keepRunning, bool reportLicenseExpired) OnInvalidLicense()
        {
            return (false, false);
        }

        /// <summary>
        /// Returns false when a needed collector mutex is already held and this is not a
        /// scope-changed run; a scope-changed run instead waits on Lock. Only the collectors
        /// flagged in collectorsToRun are locked, AzureAD before SPO.
        /// </summary>
        protected virtual bool TryLockSitMutex(string monitoringPlainId, bool isScopeChangedRun, WorkflowHelper.COLLECTORS_SET collectorsToRun)
        {
            // Created with true, the flag LockSitUploadMutex relies on to lock at construction;
            // because it is disposed after this block, it serializes only the taking of the
            // collector mutexes.
            using (var runningMutex = new ExclusiveAccess(AppCommon.CoreSitCollectMutex, monitoringPlainId, cancellationToken, true))
            {
                if((collectorsToRun & WorkflowHelper.COLLECTORS_SET.AzureAD) == WorkflowHelper.COLLECTORS_SET.AzureAD)
                {
                    // Created unlocked: TryLock decides whether this run waits or is skipped.
                    runningAzureAdSitMutex = new ExclusiveAccess(AppCommon.SitCollectAzureAdMutex, monitoringPlainId, cancellationToken, false);
                    if (!runningAzureAdSitMutex.TryLock())
                    {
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
                    runningSpoSitMutex = new ExclusiveAccess(AppCommon.SitCollectSpoMutex, monitoringPlainId, cancellationToken, false);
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

        /// <summary>
        /// Returns false without waiting when the plan's upload mutex is held; LockSitUploadMutex
        /// is the variant that waits.
        /// </summary>
        protected bool TryLockSitUploadMutex(string monitoringPlainId)
        {
            runningSitUploadMutex = new ExclusiveAccess(AppCommon.SitUploadMutex, monitoringPlainId, cancellationToken, false);
            return runningSitUploadMutex.TryLock();
        }

        protected void LockSitUploadMutex(string monitoringPlainId)
        {
            runningSitUploadMutex = new ExclusiveAccess(AppCommon.SitUploadMutex, monitoringPlainId, cancellationToken, true);
        }

        protected override void Finish()
        {
            // A default code means no result was recorded, so Stop is not called.
            if (completionCode != default)
            {
                taskStatusUpdater?.Stop(completionCode, itemStatuses);
            }
        }

        protected virtual bool IsSitDisabled()
        {
            // SIT counts as disabled when either switch is off; plan must be non-null here.
            return !plan.SITEnabled || !plan.ReportSettings.Enabled;
        }
    }
}
