/*
 * Runs one data collection pass, but only when the provider is enabled, the license is neither
 * expired nor unavailable, and a host configuration with a farm id exists. The pass builds a
 * repository report, commits queued archive files and records the reported log levels with the
 * health data provider. An event handler queues snapshot files produced while the report is built
 * to the archive manager. Cancellation comes back as a canceled result, unexpected errors are
 * logged and rethrown, and the collection steps hand their own failures to error-logging
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Core.Archives;
using Ellavan.Spa.Common.Core.Membership;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Diagnostics;
using Ellavan.Spa.Common.SitUsageReporting;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Auth;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Health;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Core.StoredProcedures;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService.ConfigurationUtilities;
using Ellavan.Spa.Services.SpaService.Properties;
using Ellavan.Spa.Core;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;

namespace Ellavan.Spa.Services.SpaService
{
    internal class DefaultDataCollectionTask
    {
        /// <summary>
        /// Holds every value of LogEventLevel; UploadFileData passes a copy, so this shared static
        /// set is never handed to the health data provider itself.
        /// </summary>
        private static readonly HashSet<LogEventLevel> DefaultLogLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every dependency is stored as given, with no null checks; the health data provider is
        /// also stored as the log writer, which compiles only because IHealthDataProvider converts
        /// implicitly to IDataSetWriter&lt;LogEventInfo&gt;.
        /// </summary>
        public DefaultDataCollectionTask(
            IManagedObjectConfiguration configuration,
            IConsoleConfiguration consoleConfiguration,
            IEnumerable<IFileEventWriter> writers,
            ChangeSummaryReportParameters parameters,
            IAuditArchiveManager fileArchiveManager,
            IHealthDataProvider healthDataProvider,
            HostItemKey itemKey,
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            ILicenseManager licenseManager,
            ILockPolicy lockPolicy,
            CancellationToken cancellationToken)
        {
            this.configuration = configuration;
            this.consoleConfiguration = consoleConfiguration;
            this.writers = writers;
            this.parameters = parameters;
            this.fileArchiveManager = fileArchiveManager;
            this.licenseManager = licenseManager;
            this.logWriter = healthDataProvider;
            this.healthDataProvider = healthDataProvider;
            this.itemKey = itemKey;
            this.hostConfigurationManager = hostConfigurationManager;
            this.lockPolicy = lockPolicy;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// On success, returns a result with isCanceled false and the reported levels. When an
        /// OperationCanceledException reaches here, returns a result with isCanceled true. Any
        /// other exception is written to the log writer and rethrown unchanged.
        /// </summary>
        public DefaultDataCollectionTaskResult Execute()
        {
            DefaultDataCollectionTaskResult result;

            try {
                var reportedLevels = GenerateReport();

                result = new DefaultDataCollectionTaskResult(isCanceled: false);
                result.ReportedLogLevels.Assign(reportedLevels);
            } catch (OperationCanceledException)
            {
                // be graceful to the caller
                Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(Logger);
                result = new DefaultDataCollectionTaskResult(isCanceled: true);
            } catch (Exception ex)
            {
                Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(logWriter, ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Logs product info first, then copies the common configuration into a new
        /// CommonConfiguration under the configuration lock, so the checks below all read one copy.
        /// </summary>
        private HashSet<LogEventLevel> GenerateReport()
        {
            SystemInfoLogger.LogCommonInfo(ProductInfo.Get());

            HashSet<LogEventLevel> reportedLevels=null;
            var generalParameters = Utils.ExecuteWithLock(configuration, () => new CommonConfiguration(configuration.CommonConfiguration));

            //run report only if SPA enabled and license is ok
            if (generalParameters.IsProviderEnabled && IsDataCollectionEnabled)
            {
                // The collection runs through ActionHelper.ExecuteNoThrowAction, with
                // LogDataCollectionError as its error callback; if the action does not finish,
                // reportedLevels stays null and an empty set is returned below.
                ActionHelper.ExecuteNoThrowAction(() =>
                {
                    reportedLevels = UploadFileData(
                        generalParameters.CentralAdministrationUrl,
                        generalParameters.CollectGroupMemberships,
                        generalParameters.CollectSnapshot);
                }, LogDataCollectionError, ExceptionHelper.OperationCanceledExceptionType);
            }

            return reportedLevels ?? new HashSet<LogEventLevel>();
        }

        private bool IsDataCollectionEnabled
        {
            // The license is checked first; because && short-circuits, the configuration lookup
            // and its debug message happen only when the license passes.
            get { return IsLicenseApplicable && IsConfigurationApplicable; }
        }

        private bool IsConfigurationApplicable
        {
            get
            {
                var config = hostConfigurationManager.TryGetItemByKey(itemKey);
                // A missing host configuration and one whose FarmId is Guid.Empty both count as
                // not configured.
                var isApplicable = (config != null && config.FarmId != Guid.Empty);

                if (isApplicable == false)
                {
                    Logger.Debug("Reporting is not configured.");
                }

                return isApplicable;
            }
        }

        /// <summary>
        /// Builds the report first; archive files are committed and log levels reported only when a
        /// report exists, and the report is disposed after both steps.
        /// </summary>
        private HashSet<LogEventLevel> UploadFileData(string centralAdministrationUrl, bool addMemberships, bool doTakeSnapshot)
        {
            CustomResourceWrapper<IReportData<string, long>> report = null;

            ActionHelper.ExecuteNoThrowAction(() => {
                        report = GenerateRepository(centralAdministrationUrl, doTakeSnapshot);
            },
                LogGenerateRepositoryReportError,
                ExceptionHelper.OperationCanceledExceptionType);

            // report stays null when GenerateRepository returns null or does not complete; in that
            // case no files are committed and no levels are reported.
            if (report == null)
            {
                return new HashSet<LogEventLevel>();
            }

            using (report)
            {
                CommitFiles(addMemberships);
                // The provider gets a fresh set holding all levels, and whatever it returns is
                // copied into a new set before being passed up.
                return new HashSet<LogEventLevel>(healthDataProvider.SetReportedLogLevels(new HashSet<LogEventLevel>(DefaultLogLevels)));
            }
        }

        private void CommitFiles(bool addMemberships)
        {
            // addMemberships comes from CollectGroupMemberships in the common configuration.
            var membershipProviderFactory = AuditArchiveHelper.GetMembershipProviderFactory(GetSharePointServiceProvider(), consoleConfiguration, configuration, logWriter, addMemberships);
            AuditArchiveHelper.MoveNoThrowException(fileArchiveManager, membershipProviderFactory, logWriter, cancellationToken);
        }

        private CustomResourceWrapper<IReportData<string, long>> GenerateRepository(string centralAdministrationUrl, bool takeSnapshot)
        {
            CustomResourceWrapper<IReportData<string, long>> report;

            // The handler is attached before BuildReport runs, so snapshot files written during
            // the build reach the archive queue.
            var repositoryReportBuilder = new RepositoryReportBuilder(consoleConfiguration, logWriter, cancellationToken, lockPolicy, new LogEventFactory());
            repositoryReportBuilder.SnapshotChangesGenerated += OnSnapshotChangesGenerated;
            // The data service is disposed as soon as BuildReport returns, while the returned
            // report wrapper stays open for the caller to dispose.
            using (var dataService = GetSharePointServiceProvider().GetDataService()) { 
                report = repositoryReportBuilder.BuildReport(dataService.Get(), writers, centralAdministrationUrl, parameters, takeSnapshot, saveTransaction:false);
            }

            return report;
        }

        private void OnSnapshotChangesGenerated(object sender, FileEventArgs e)
        {
            // Queues each snapshot file the builder reports, passing false as the second argument.
            fileArchiveManager.AddFileToQueue(e.FileName, false);
        }

        private ISharePointServiceProvider GetSharePointServiceProvider()
        {
            return ServiceHelper.GetSharePointServiceProvider(configuration);
        }

        private bool IsLicenseApplicable {
            // Collection is allowed only when the license is neither expired nor unavailable;
            // GetLicense is called separately for each check.
            get { return !licenseManager.GetLicense().IsExpired && !licenseManager.GetLicense().IsUnavailable; }
        }

        /// <summary>
        /// Writes the error both to the class logger and as an event through the log writer.
        /// </summary>
        private void LogDataCollectionError(Exception ex)
        {
            ExceptionHelper.LogException(Logger, ex, "Unexpected error");
            Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, EventsHelper.GetUnexpectedError(ex.Message));
        }

        private void LogGenerateRepositoryReportError(Exception ex)
        {
            ExceptionHelper.LogException(Logger, ex, "Unexpected error while generating report.");
            Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, EventsHelper.GetGenerateRepositoryReportUnexpectedError(ex.Message));
        }

        /// <summary>
        /// All fields are readonly and are set only by the constructor.
        /// </summary>
        private readonly IManagedObjectConfiguration configuration;
        private readonly IConsoleConfiguration consoleConfiguration;
        private readonly IEnumerable<IFileEventWriter> writers;
        private readonly ChangeSummaryReportParameters parameters;
        private readonly IAuditArchiveManager fileArchiveManager;
        private readonly ILicenseManager licenseManager;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly IHealthDataProvider healthDataProvider;
        private readonly HostItemKey itemKey;
        private readonly HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;
        private readonly ILockPolicy lockPolicy;
        private readonly CancellationToken cancellationToken;
    }
}
