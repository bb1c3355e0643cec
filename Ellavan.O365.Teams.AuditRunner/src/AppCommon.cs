/*
 * Holds helpers shared by the audit runners: process-wide trace hooks, lookup of the collector's
 * short-term working folder and of a plan's subfolder inside it, and the license-expired email.
 * The folder resolver is built on first use and cached in a static field, so later calls reuse it.
 * The mutex name constants sit here so different runners can refer to the same names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Licenses;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Changes.Delivery.Email;

namespace Ellavan.O365.Teams.AuditRunner
{
    public static class AppCommon
    {
        public const string CoreCollectMutex = "CoreCollectMutex";
        public const string ChangesForcedCollectMutex = "ChangesForcedCollectMutex";
        public const string ChangesCollectMutex = "ChangesCollectMutex";
        public const string CoreSitCollectMutex = "CoreSitCollectMutex";
        public const string SitCollectAzureAdMutex = "SitCollectAzureAdMutex";
        public const string SitCollectSpoMutex = "SitCollectSpoMutex";
        public const string SitUploadMutex = "SitUploadMutex";
        public const string SummariesMutex = "SummariesMutex";
        /// <summary>
        /// Stays null until GetCollectorShortTermFolder first runs; after that the same resolver is
        /// reused for every later call.
        /// </summary>
        private static RegistryDataPathResolver _specifiedWorkingFolder;

        public static void Init()
        {
            // Each call adds another pair of handlers, so calling Init twice logs each unhandled
            // exception and each exit twice; the AuditRunner constructor calls it once per runner
            // instance.
            AppDomain.CurrentDomain.UnhandledException += delegate(object _, UnhandledExceptionEventArgs args) { Trace.TraceError($"Unhandled exception {args.ExceptionObject}"); };
            AppDomain.CurrentDomain.ProcessExit += delegate(object _, EventArgs __) { Trace.TraceInformation($"Stopping the process"); };
        }

        public static string GetCollectorShortTermFolder()
        {
            _specifiedWorkingFolder ??= RegistryDataPathResolver.CreateInstance();
            // Appends the fixed Teams collect folder name to the resolved short-term data path.
            return Path.Combine(_specifiedWorkingFolder.ResolveDataPath(WellKnownDataPath.ShortTerm), AuditRunnerStrings.sTeamsCollectFolder); 
        }

        public static (string collectWorkingFolder, string mpWorkingFolder) GetWorkingFolders(string monitoringPlainId)
        {
            var collectWorkingFolder = GetCollectorShortTermFolder();
            // The plan folder is a child named by the plan id, e.g. id "abc" gives <collect
            // folder>/abc; AuditRunner.Run lowercases the id before passing it.
            return (collectWorkingFolder, Path.Combine(collectWorkingFolder, monitoringPlainId));
        }

        public static CompletionCode NotifyLicenseExpired(
            string monitoringPlanId,
            string mpWorkingFolder,
            SummaryNotification notificationSettings,
            License license,
            IHealthLog healthLog,
            CancellationToken cancellationToken)
        {
            // An empty recipient list, or one where every recipient is disabled, returns Warning
            // without sending anything.
            if (!notificationSettings.EmailRecipients.Any(x => x.IsEnabled))
            {
                Logger.Warning(AuditRunnerStrings.sNoRecepientsCatch);
                return CompletionCode.Warning;
            }

            Logger.Info(AuditRunnerStrings.sTrialExpirationNotification); 

            // The email is generated with CompletionCode.Success, and the result of sending is
            // passed to ProcessResult with the health log; its out value is discarded.
            return new EmailSender(new EmailGenerator(EmailType.LicenseExpired, monitoringPlanId, license, notificationSettings, CompletionCode.Success, mpWorkingFolder))
                .SendEmail(cancellationToken)
                .ProcessResult(healthLog, out var __);
        }
    }
}
