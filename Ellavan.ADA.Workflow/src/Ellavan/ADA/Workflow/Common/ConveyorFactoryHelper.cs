/*
 * Builds the handlers and buffers that a change-processing conveyor uses. Two methods create
 * summary report handlers from the audit system configuration. They differ in stylesheet pack,
 * node converter and the initial-collection flag. CreateAuditCoreHandler chains the rest: a
 * retrying timeout executor feeds a batching uploader, and the same uploader drives a backup
 * uploader over dump files already in the archive folder, taken newest first. The resulting
 * handler is wrapped so that a failed upload moves the live buffer's items into a backup buffer
 * file in that folder and then rethrows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Workflow.Common
{
    public static class ConveyorFactoryHelper
    {
        public static IChangeHandler CreateChangeSummaryHandler(IAuditSystemConfiguration configuration, Ellavan.ADA.Common.NodeHelpers.IChangeToNodeConverter nodeConverter, CollectorInfo collectorInfo, string asGuid, 
            string subject, CollectionState state, bool initialDataCollection, string workingDirectory)
        {
            // asGuid must be a GUID string: new Guid throws ArgumentNullException on null and
            // FormatException on other text. Recipients, the CSV attachment and compression flags
            // and the origination flag all come from the configuration, while ContainerName is
            // always empty.
            ReportingHandlerSettings reportingHandlerSettings = new ReportingHandlerSettings { MailSubject = subject, State = state, Recipients = MailHelper.MailAddressesToList(configuration.ChangeSummaryRecipients),
                AttachCsv = configuration.AttachDetailsAsCSV, CompressCsv = configuration.CompressAttachments, InitialDataCollection = initialDataCollection, IncludeOrigination = configuration.LogonSessionStorageEnabled,
                AuditedSystemId = new Guid(asGuid), ContainerId = configuration.ContainerId, ContainerName = string.Empty};
            // Passes the caller's node converter and the Regular stylesheet pack; the state goes
            // both into the settings and straight to the handler.
            return new SummaryReportHandler(reportingHandlerSettings, nodeConverter, XsltPack.Regular, collectorInfo, state, workingDirectory);
        }

        /// <summary>
        /// Same settings as CreateChangeSummaryHandler except that InitialDataCollection is fixed
        /// to false, no node converter is given and the Summary stylesheet pack is used.
        /// </summary>
        internal static IChangeHandler CreateDefaultChangeHandler(
            IAuditSystemConfiguration configuration, CollectorInfo collectorInfo, string asGuid, string subject, CollectionState state,
            string workingDirectory)
        {
            ReportingHandlerSettings reportingHandlerSettings = new ReportingHandlerSettings
            {
                MailSubject = subject,
                State = state,
                Recipients = MailHelper.MailAddressesToList(configuration.ChangeSummaryRecipients),
                AttachCsv = configuration.AttachDetailsAsCSV,
                CompressCsv = configuration.CompressAttachments,
                InitialDataCollection = false,
                IncludeOrigination = configuration.LogonSessionStorageEnabled,
                AuditedSystemId = new Guid(asGuid),
                ContainerId = configuration.ContainerId,
                ContainerName = string.Empty
            };
            return new SummaryReportHandler(
                reportingHandlerSettings, null, XsltPack.Summary, collectorInfo, state, workingDirectory);
        }

        /// <summary>
        /// The changes buffer of one run in the given directory, named after the application and
        /// the run's start time (ChangesDumps). Missing from the tree; written from its callers
        /// (AdReportDumper, 006, 015, 017) and the backup buffer below.
        /// </summary>
        public static IBuffer<T> CreateBuffer<T>(string directory, DateTime date, eSessionProvider auditedApplication) where T : IChange
        {
            var fileName = ChangesDumps.GetDumpFileName(auditedApplication, date);
            // The backup buffer uses this same file name behind an "AuditSystem {id} " prefix, so
            // a live buffer and its backup in one folder get different files.
            return new CachedBinaryBuffer<T>(Path.Combine(directory, fileName), new ADCRDeserializationBinder());
        }

        /// <summary>
        /// The handler that uploads the run's buffer to the audit core, then the backups left in
        /// the backup folder by earlier runs. Missing from the tree; written from its callers
        /// (006, 015, 017) and the private helpers below. Inferred: the backup folder is the
        /// audit archive directory the callers pass; the batch size and retry policy come from the
        /// configuration's MetaInformation; when the upload fails, the run's changes are kept in a
        /// backup buffer in that folder for the next run, and the failure is logged.
        /// </summary>
        public static IChangeHandler CreateAuditCoreHandler<T>(IAuditSystemConfiguration cfg, AuditCoreChangesConverter converter, Session session,
            DateTime startTime, eSessionProvider provider, ChangeProviderType type, IBuffer<T> buffer, string auditArchiveDirectory, ILogger logger) where T : IChange
        {
            // Ensures the archive folder exists before the backup uploader lists files in it,
            // since Directory.GetFiles throws DirectoryNotFoundException on a missing folder; it
            // does nothing when the folder is already there.
            Directory.CreateDirectory(auditArchiveDirectory);
            // Retry count, delay and delay multiplier for each upload attempt come from
            // MetaInformation through CreateTimeoutSettings.
            var executor = new TimeoutExecutor(new AttemptTimeoutService(CreateTimeoutSettings(cfg.MetaInformation)).GetAttemptTimeout);
            var uploader = new AuditCoreChangesUploader<T>(converter, cfg.MetaInformation.ActivityRecordUploadBatchSize, null, null, executor);
            // The backup uploader shares this uploader, so old backups go through the same batch
            // size and retry settings. The backup file list is taken now, when the handler is
            // built, not when it runs.
            var backupUploader = CreateAuditCoreBackupChangesUploader(auditArchiveDirectory, provider, session, uploader);
            // The provider type's name is both the buffer context read back on failure and the
            // source of the failure service record.
            var contextName = type.ToString();
            var handler = new AuditCoreChangesHandler<T>(buffer, contextName, session, uploader, backupUploader);
            // The backup factory is a lambda, so a backup file is created only when an upload
            // fails and items remain. Its name is built from startTime, matching the run's own
            // dump name plus the audit system prefix.
            return new BackupOnFailureHandler<T>(handler, buffer, contextName,
                () => CreateBufferForChangesBackup<T>(auditArchiveDirectory, startTime, provider, session.AuditSystem),
                e => logger.LogRecord(new ServiceRecord(e.Message, session.AuditItemValue, Status.Failure, contextName)));
        }

        /// <summary>
        /// Inferred (see CreateAuditCoreHandler): on a failed upload, copies what is left in the
        /// live buffer to a backup buffer, clears the live one, logs the failure and rethrows it.
        /// </summary>
        private sealed class BackupOnFailureHandler<T> : IChangeHandler where T : IChange
        {
            private readonly IChangeHandler _inner;
            private readonly IBuffer<T> _buffer;
            private readonly string _contextName;
            /// <summary>
            /// Called at most once per failed Process call, and only when the live buffer still
            /// held items.
            /// </summary>
            private readonly Func<IBuffer<T>> _createBackup;
            private readonly Action<Exception> _log;

            public BackupOnFailureHandler(IChangeHandler inner, IBuffer<T> buffer, string contextName, Func<IBuffer<T>> createBackup, Action<Exception> log)
            {
                _inner = inner;
                _buffer = buffer;
                _contextName = contextName;
                _createBackup = createBackup;
                _log = log;
            }

            public void Process(IEnumerable<IChange> changes)
            {
                try
                {
                    _inner.Process(changes);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Audit core upload failed, keeping changes for the next run: {0}", e);
                    _log(e);
                    // Drains the whole context named after the provider type; entries that are
                    // null or carry a null Item are skipped.
                    var items = new List<T>();
                    using (var context = _buffer.CreateBufferContext(_contextName))
                    {
                        while (!context.EndOfContext)
                        {
                            var item = context.Read();
                            if (item != null && item.Item != null)
                            {
                                items.Add(item.Item);
                            }
                        }
                    }
                    // No backup file is created when nothing was read.
                    if (items.Count > 0)
                    {
                        _createBackup().Write(items);
                    }
                    // The live buffer is cleared even when it held nothing. If reading or writing
                    // the backup throws, that exception leaves the method instead and this clear
                    // does not run.
                    _buffer.Clear();
                    // The conveyor still hears of the failure.
                    throw;
                }
            }
        }

        private static IBuffer<T> CreateBufferForChangesBackup<T>(
            string changesBackupPath, DateTime date, eSessionProvider auditedApplication, Guid asid) where T: IChange
        {
            var fileName = ChangesDumps.GetDumpFileName(auditedApplication, date);
            // For audit system id G and dump name D the file is "AuditSystem G D", with G in the
            // Guid's default hyphenated form.
            var solidFileName = string.Format("AuditSystem {0} {1}", asid, fileName);

            var buffer = new CachedBinaryBuffer<T>(Path.Combine(changesBackupPath, solidFileName), new ADCRDeserializationBinder());
            return buffer;
        }

        /// <summary>
        /// Copies the three audit core retry values one to one; other TimeoutSettings members keep
        /// their defaults.
        /// </summary>
        private static TimeoutSettings CreateTimeoutSettings(MetaInformation metaInformation)
        {
            TimeoutSettings settings = new TimeoutSettings();
            settings.AuditCoreCopyRetryCount = metaInformation.AuditCoreCopyRetryCount;
            settings.AuditCoreCopyRetryDelayMilliseconds = metaInformation.AuditCoreCopyRetryDelayMilliseconds;
            settings.AuditCoreCopyRetryDelayMultiplier =
                metaInformation.AuditCoreCopyRetryDelayMultiplier;
            return settings;
        }

        private static AuditCoreBackupChangesUploader<T> CreateAuditCoreBackupChangesUploader<T>(
            string changesBackupPath,
            eSessionProvider applicationProvider, Session session, AuditCoreChangesUploader<T> uploader) where T: IChange
        {
            // Takes every file in the folder whose name ends with the provider's full dump
            // extension, whatever prefix it has.
            List<string> list = new List<string>();
            list.AddRange(Directory.GetFiles(changesBackupPath,
                string.Format("*{0}", ChangesDumps.GetFullFileExtention(applicationProvider))));
            try
            {
                // Orders newest first, because the comparer returns date(s1).CompareTo(date(s)).
                // Each date is the text between the first underscore and the first dot of the full
                // path string, parsed by UtcUnderscoreStringToDateTime.
                list.Sort((s, s1) =>
                {
                    int start = s.IndexOf("_", StringComparison.Ordinal);
                    int end = s.IndexOf(".", StringComparison.Ordinal);
                    DateTime date = DateTimeFunctions.UtcUnderscoreStringToDateTime(s.Substring(start + 1, end - start - 1));
                    start = s1.IndexOf("_", StringComparison.Ordinal);
                    end = s1.IndexOf(".", StringComparison.Ordinal);
                    return DateTimeFunctions.UtcUnderscoreStringToDateTime(s1.Substring(start + 1, end - start - 1)).CompareTo(date);
                });
            }
            catch
            {
                // Any exception from parsing or sorting is only traced, and the files are passed
                // on in whatever order the list then holds.
                Trace.TraceWarning("Cannot sort list of the files");
            }
            // Maps each full path to its bare file name; GetFiles yields distinct paths, so
            // ToDictionary never meets a duplicate key.
            var dictionary = list.ToDictionary(s => s, s => Path.GetFileName(s));
            return new AuditCoreBackupChangesUploader<T>(uploader, dictionary,
                session);
        }
    }

}
