/*
 * Base class for an audit task executable built on the template-method pattern. Run parses the
 * arguments, sets up logging, working folders, cancellation, configuration and the license, then
 * hands control to the subclass through Run(parser). Subclasses provide InitializeRun, Run, Finish
 * and the invalid-license policy. Exceptions are turned into completion codes and health-log
 * events. The finally block calls Finish on every path and disposes any exclusive-access locks the
 * subclass has assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Licenses;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using HealthLog = Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.AuditRunner.Workflows;

namespace Ellavan.O365.Teams.AuditRunner
{
    public abstract class AuditRunner
    {
        protected MonitoringPlan plan;
        protected string workingFolder;
        protected string mpWorkingFolder;
        protected IHealthLog healthLog;
        protected IConfigServer configServer;
        protected ConfigurationManager configurationManager;
        protected License license;
        protected CancellationToken cancellationToken;
        protected CompletionCode completionCode;
        /// <summary>
        /// Subclasses set these lock fields; Run's finally block disposes any that are non-null,
        /// whether the run succeeded or failed.
        /// </summary>
        protected ExclusiveAccess runningForcedMutext;
        protected ExclusiveAccess runningScheduledMutex;
        protected ExclusiveAccess runningSummariesMutex;
        protected ExclusiveAccess runningAzureAdSitMutex;
        protected ExclusiveAccess runningSpoSitMutex;
        protected ExclusiveAccess runningSitUploadMutex;

        private readonly AuditTaskType _AuditTaskType;
        private readonly String[] _args;

        protected IDictionary<string, CompletionCode> itemStatuses = new Dictionary<string, CompletionCode>();
        
        protected AuditRunner(AuditTaskType auditTaskType, string[] args)
        {
            _AuditTaskType = auditTaskType;
            _args = args;

            AppCommon.Init();
        }

        /// <summary>
        /// keepRunning only decides whether a missing license is written to the health log, and
        /// reportLicenseExpired is only consulted when a license exists but is invalid; in both
        /// cases Run returns without calling Run(parser).
        /// </summary>
        protected abstract (bool keepRunning, bool reportLicenseExpired) OnInvalidLicense();

        public void Run()
        {
            CommandLineParser parser = null;
            string monitoringPlanId = null;
            string args = null;
            (string collectWorkingFolder, string mpWorkingFolder) folders=(null, null);

            try
            {
                healthLog = GetHealthLog();
                parser = new CommandLineParser(_args);
                // On invalid arguments the arguments are written with the flag set and Run
                // returns, but the finally block still calls Finish and disposes the locks.
                if (!parser.IsValid(AdditionalParametes()))
                {
                    parser.WriteArgs(true);
                    return;
                }
                parser.WriteArgs();
                InitializeRun(parser);

                // The lowercased id is used for the logger and for the plan folder name.
                monitoringPlanId = parser.GetMonitoringPlanId().ToLower();

                // Joins every argument after the first, e.g. ["id","-a","-b"] gives "-a" +
                // separator + "-b"; a single argument gives an empty string.
                args = _args.Length <= 1 ? string.Empty : string.Join(AuditRunnerStrings.parametersSeparator, _args.Skip(1));

                Logger.Init(monitoringPlanId, args);
                parser.WriteArgs();

                folders = AppCommon.GetWorkingFolders(monitoringPlanId);
#pragma warning disable CA1508
                (workingFolder, mpWorkingFolder) = folders;
#pragma warning restore CA1508
                cancellationToken = new CancellationChecker(true).CancellationToken;

                configServer = ConfigServerFactory.GetInstance();
                configurationManager = new ConfigurationManager(configServer);

                // The plan is read through a new ConfigurationManager instance rather than the
                // configurationManager field, although both share the same configServer.
                plan = new ConfigurationManager(configServer).GetMonitoringPlan(monitoringPlanId);
                healthLog = GetHealthLog(plan.Name);
                license = new LicenseManager(configServer).GetLicense();
                // A null license and an invalid license both set Warning and stop the run here;
                // only an invalid existing license can trigger the expiry email.
                if (license == null || !license.IsValid())
                {
                    completionCode = CompletionCode.Warning;
                    var (keepRunning, reportLicenseExpired) = OnInvalidLicense();

                    if (license == null)
                    {
                        if (keepRunning)
                        {
                            healthLog.WriteEvent(HealthLog.Events.CommonErrorAllItemsEvent(string.Format(Common.Properties.Resources.UnexpectedError, AuditRunnerStrings.sLicenseNotFound)));
                        }
                    }
                    else
                    {
                        if (reportLicenseExpired)
                        {
                            completionCode = CompletionCode.Warning;
                            healthLog.WriteEvent(HealthLog.Events.CommonErrorAllItemsEvent(Common.Properties.Resources.LicenseExpired));
                            AppCommon.NotifyLicenseExpired(monitoringPlanId, mpWorkingFolder, plan.Notification, license, healthLog, cancellationToken);
                        }
                    }
                    
                    return;
                }

                // Collector settings are loaded from the same short-term folder that
                // GetWorkingFolders used, before the subclass run starts.
                CollectorSettings.Load(AppCommon.GetCollectorShortTermFolder());
                Run(parser);
            }
            catch (ConfigurationReadException ex)
            {
                // Prefers the name of the loaded plan and falls back to the name carried by the
                // exception; the health log is rebuilt only in the fallback case. With no name at
                // all, the event without a monitoring plan is used.
                var name = plan?.Name;
                if (name == null && ex.MonitoringPlanName != null)
                {
                    name = ex.MonitoringPlanName;
                    healthLog = GetHealthLog(name);
                }
                WorkflowHelper.NotifyCommonError(ex, name == null ? HealthLog.Events.CommonErrorWithoutMonitoringPlan: HealthLog.Events.CommonErrorAllItemsEvent, healthLog);
                completionCode = CompletionCode.Warning;
            }
            catch (OperationCanceledException)
            {
                Logger.Error(AuditRunnerStrings.sTaskCancelled);
                // Setting Cancelled here is what makes the finally block write the cancellation
                // event.
                completionCode = CompletionCode.Cancelled;
            }
            catch (Exception ex)
            {
                WorkflowHelper.NotifyUnexpectedError(ex, plan == null ? HealthLog.Events.CommonErrorWithoutMonitoringPlan : HealthLog.Events.CommonErrorAllItemsEvent, healthLog);
                completionCode = CompletionCode.Warning;
            }
            finally
            {
                // A bitwise test, so any code that includes the Cancelled bit triggers the event;
                // healthLog may still be null if creating it threw.
                if ((completionCode & CompletionCode.Cancelled) == CompletionCode.Cancelled)
                {
                    healthLog?.WriteEvent(HealthLog.Events.CommonErrorAllItemsEvent(Common.Properties.Resources.TaskCancelled));
                }

                // Finish runs on every path, including invalid arguments and an invalid license,
                // and always before the locks are released.
                Finish();
                
                runningForcedMutext?.Dispose();
                runningScheduledMutex?.Dispose();
                runningSummariesMutex?.Dispose();
                runningAzureAdSitMutex?.Dispose();
                runningSpoSitMutex?.Dispose();
                runningSitUploadMutex?.Dispose();
            }
        }

        protected virtual string[] AdditionalParametes()
        {
            return new string[] { };
        }

        protected abstract void InitializeRun(CommandLineParser parser);

        protected abstract void Run(CommandLineParser parser);

        protected abstract void Finish();

        /// <summary>
        /// The default logs write through EventLogWriter and are tagged with the task type;
        /// subclasses may override them.
        /// </summary>
        protected virtual IHealthLog GetHealthLog()
        {
            return new EventLogWriter(_AuditTaskType);
        }
        protected virtual IHealthLog GetHealthLog(string planName)
        {
            return new EventLogWriter(_AuditTaskType, planName);
        }

        /// <summary>
        /// Gives subclasses a health log built on WorkflowHelper.LoggingHealthLog instead of
        /// EventLogWriter.
        /// </summary>
        protected IHealthLog GetSilentHealthLog()
        {
            return new WorkflowHelper.LoggingHealthLog();
        }
    }
}
