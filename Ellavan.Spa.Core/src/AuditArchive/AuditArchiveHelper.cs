// Written from its callers (171 DefaultDataCollectionTask.CommitFiles, StoreEventsTask.ProcessArchiving,
// BackgroundTaskManagerHelper) and modelled on the SharePoint Online twin (120
// Ellavan.O365.Spa.Core.AuditArchive.AuditArchiveHelper): moving the instance's event files into the
// audit archive without letting a failure reach the task.
using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Membership;
using ILog = global::Common.Logging.ILog;
using LogManager = global::Common.Logging.LogManager;

namespace Ellavan.Spa.Core.AuditArchive
{
    public static class AuditArchiveHelper
    {
        /// <summary>Set on an exception whose failure the save error handler has written to the health log already.</summary>
        private const string ReportedKey = "Ellavan.Spa.Core.AuditArchive.Reported";

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The group memberships the archive records of a move are given: null (none) unless the
        /// instance collects group memberships; else the SharePoint groups of each record's site
        /// collection, read through the instance's SharePoint service.
        /// </summary>
        public static ICreationPolicy<IMembershipProvider> GetMembershipProviderFactory(ISharePointServiceProvider serviceProvider,
            IConsoleConfiguration consoleConfiguration, IManagedObjectConfiguration configuration, IDataSetWriter<LogEventInfo> logWriter,
            bool addMemberships)
        {
            if (!addMemberships)
                return null;
            if (serviceProvider == null)
                throw new ArgumentNullException(nameof(serviceProvider));
            return CreationPolicyFactory.Create<IMembershipProvider>(() => new SharePointGroupMembershipProvider(serviceProvider, logWriter));
        }

        /// <summary>
        /// Moves the queued files to the archive. A cancellation goes on to the caller; any other
        /// failure is logged and written to the health log (once), and the files wait for the next move.
        /// </summary>
        public static void MoveNoThrowException(IAuditArchiveManager manager, ICreationPolicy<IMembershipProvider> membershipProviderFactory,
            IDataSetWriter<LogEventInfo> logWriter, CancellationToken cancellationToken)
        {
            ActionHelper.ExecuteNoThrowAction(() => Migrate(manager, membershipProviderFactory, cancellationToken),
                ex => LogAndSaveException(ex, logWriter), ExceptionHelper.OperationCanceledExceptionType);
        }

        /// <summary>
        /// The handler the archive manager calls when a save fails: it writes the failure, with the
        /// archive data folder, to the health log.
        /// </summary>
        public static ICreationPolicy<Action<Exception>> GetSaveErrorHandlerFactory(IConsoleConfiguration consoleConfiguration,
            IDataSetWriter<LogEventInfo> healthProvider)
        {
            if (consoleConfiguration == null)
                throw new ArgumentNullException(nameof(consoleConfiguration));
            if (healthProvider == null)
                throw new ArgumentNullException(nameof(healthProvider));
            return CreationPolicyFactory.Create<Action<Exception>>(() => ex =>
            {
                var folder = Utils.ExecuteWithLock(consoleConfiguration, () => consoleConfiguration.AuditArchiveDataPath);
                healthProvider.LogEvent(EventsHelper.CannotStoreEventsToAuditArchiveEvent(ex.Message + " (" + folder + ")"));
                ex.Data[ReportedKey] = true;
            });
        }

        private static void Migrate(IAuditArchiveManager manager, ICreationPolicy<IMembershipProvider> membershipProviderFactory,
            CancellationToken cancellationToken)
        {
            Log.Info("Processing migration to Audit Archive");
            manager.MoveToArchive(membershipProviderFactory, cancellationToken);
            Log.Info("Processing migration to Audit Archive completed.");
        }

        private static void LogAndSaveException(Exception ex, IDataSetWriter<LogEventInfo> logWriter)
        {
            ExceptionHelper.LogException(Log, ex, "Cannot move Audit records");
            if (!ex.Data.Contains(ReportedKey))
                logWriter.LogEvent(EventsHelper.CannotStoreEventsToAuditArchiveEvent(ex.Message));
        }
    }
}
