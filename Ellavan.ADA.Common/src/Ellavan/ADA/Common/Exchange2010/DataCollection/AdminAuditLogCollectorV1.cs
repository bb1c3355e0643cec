/*
 * Reads the admin audit log of one Exchange server page by page and writes the events newer than a
 * saved bookmark into a temporary file. It then renames that file after the time span it covers
 * and moves the bookmark forward. The bookmark is an AalDataCollectionSettings loaded through
 * AalDataCollectionSettingsProvider, and its time stays DateTime.MinValue until a first run stores
 * the first event it saw. On that first run one page is read, nothing is written and only the
 * bookmark is recorded, so later runs start from that point. Errors are caught and reported as
 * failed-collection service records.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.ErrorHandlers;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    public class AdminAuditLogCollectorV1 : IEventCollector
    {
        private CTaskInfo taskInfo;
        private readonly ILogger logger;
        /// <summary>
        /// One corrector instance is reused for every event this collector handles.
        /// </summary>
        private readonly TimeZoneCorrector timeZoneCorrector;

        public AdminAuditLogCollectorV1(CTaskInfo taskInfo, ILogger logger)
        {
            this.taskInfo = taskInfo;
            this.logger = logger;
            this.timeZoneCorrector = new TimeZoneCorrector();
        }

        public void CollectEvents()
        {
            Trace.TraceInformation("Admin audit log collector started.");

            try
            {
                var aalErrorHandler = new AalErrorsLoggerAdapter(
                    taskInfo.DomainName, this.logger, new AALErrorFilter());

                var collector =
                    new AALSnapshot(this.taskInfo, aalErrorHandler);

                if (collector.IsNeedToSaveSnapshot())
                {
                    Trace.TraceInformation("Snapshot of AAL data for {0} needs to be saved");

                    EcrPowerShell.ThrowExceptionIfPowerShell2IsNotInstalled();

                    IErrorHandler<ServiceRecord> errorHandler = new CommonLoggerAdapter(this.logger, new AALErrorFilter());

                    // An empty server name ends the run here, before any file or settings work and
                    // without the closing trace at the end of the method.
                    var exchangeServer = AALSnapshotServerManager.GetExchangeServer(taskInfo, errorHandler);
                    if (string.IsNullOrEmpty(exchangeServer))
                        return;

                    var savedDataSettings = new AalDataCollectionSettingsProvider(
                        taskInfo.DomainName, taskInfo.SavePath);
                    AalDataCollectionSettings settings = savedDataSettings.LoadSettings();
                    // A stored time of DateTime.MinValue means no bookmark exists yet.
                    bool isFirstRun = settings.LastCollectedEventRunTime == DateTime.MinValue;

                    var bulkSizeTracker = new BulkSizeTracker();
                    // The page size starts at the value from BulkSizeTracker.SyncBulkSize and can
                    // grow while reading.
                    var reader = new AdminAuditLogReader(exchangeServer, taskInfo.DataProcessingAccount.UserName, taskInfo.DataProcessingAccount.Password, bulkSizeTracker.SyncBulkSize());

                    var aalFilesDir = AALRepositoryManager.GetAALFolder(taskInfo.DomainName, taskInfo.SavePath);

                    // A new GUID makes the temporary name unique for this run, and the name then
                    // passes through CreateBackupFileName before use.
                    var tempFile = System.IO.Path.Combine(aalFilesDir, string.Format("{0}.{1}.bin", Guid.NewGuid(), "aaltmp"));
                    tempFile = FileHelper.CreateBackupFileName(tempFile);
                    // CorrectCNs shares this connection holder across all events, and the finally
                    // block closes its connections.
                    var connectionSingleton = new ConnectionSingleton();
                    try
                    {
                        // These start values let the first written event set both bounds; if they
                        // are still unchanged after reading, no event was written and no file is
                        // kept.
                        var minTime = DateTime.MaxValue;
                        var maxTime = DateTime.MinValue;

                        bool needToCollectionLastEvents = false;
                        // On later runs, reading stops at events more than 12 hours older than the
                        // bookmark: for a bookmark at 20:00 the cutoff is 08:00 the same day. On a
                        // first run the cutoff is MinValue, so time never stops the read.
                        DateTime nextCollectingTime = !isFirstRun ?
                            (settings.LastCollectedEventRunTime.AddHours(-12)) : DateTime.MinValue;

                        // Filled from the first event read, which becomes the next bookmark.
                        AalDataCollectionSettings newSettings = null;

                        using (var writer = new XmlEventWriter(tempFile))
                        {
                            bool moreData = false;
                            do
                            {
                                var response = reader.ReadNextPage();
                                moreData = response.MoreData;

                                // A page that is empty but reports more data makes the reader
                                // double its page size, for example from 500 to 1000, and try
                                // again. On a first run the loop condition is false, so the
                                // continue ends the loop instead.
                                if (response.Events.Any() == false && response.MoreData == true)
                                {
                                    reader.SetPageSize(reader.GetPageSize() << 1);
                                    Trace.TraceInformation("More data to read: {0}", reader.GetPageSize());
                                    continue;
                                }
                                Trace.TraceInformation("Events readed -> {0}", response.Events.Count);

                                foreach (AALResult._Event _event in response.Events)
                                {
                                    // Converted to UTC the same way the stored bookmark time was,
                                    // so the two compare directly.
                                    var aalDateTime = Convert.ToDateTime(_event.RunDateUTC);
                                    var eventUploadTime = aalDateTime.ToUniversalTime();
                                    if (newSettings == null)
                                    {
                                        newSettings = new AalDataCollectionSettings()
                                        {
                                            LastCollectedEventRunTime = eventUploadTime,
                                            LastCollectedEventIdentity = _event.Identity
                                        };
                                    }
                                    Ellavan.Common.Services.TraceHelper.TraceVerbose("Read event, RunDateUTC = {0}, Identidy = {1}.",
                                        _event.RunDateUTC, _event.Identity);
                                    // Reaching the bookmark event ends the read: same time and
                                    // same identity, or any event at that time when no identity
                                    // was stored. It also sets the flag that suppresses the
                                    // roll-over warning below.
                                    if (eventUploadTime == settings.LastCollectedEventRunTime &&
                                        (string.IsNullOrEmpty(settings.LastCollectedEventIdentity) ||
                                        settings.LastCollectedEventIdentity == _event.Identity)
                                        )
                                    {
                                        //we are finished
                                        needToCollectionLastEvents = true;
                                        moreData = false;
                                        break;
                                    }
                                    // An event older than the 12-hour cutoff also ends the read,
                                    // but leaves the flag unset.
                                    if (eventUploadTime < nextCollectingTime)
                                    {
                                        moreData = false;
                                        break;
                                    }
                                    // The time span of written events is tracked only on later
                                    // runs and is used to name the output file.
                                    if (!isFirstRun && minTime > eventUploadTime)
                                        minTime = eventUploadTime;

                                    if (!isFirstRun && maxTime < eventUploadTime)
                                        maxTime = eventUploadTime;

                                    // Each event is enriched before it is written: snapshot
                                    // update, caller UPN and CN corrections, then time-zone
                                    // correction.
                                    if (!isFirstRun)
                                    {
                                        EcrSnapshot.UpdateAALEvent(_event, this.taskInfo);
                                        AALEventCallerCorrector.CorrectUpns(taskInfo.DomainName, _event);
                                        AALEventCallerCorrector.CorrectCNs(_event, connectionSingleton);
                                        CorrectEventTimeZone(_event);

                                        Trace.TraceInformation("Append event: " + _event.Identity + ", at " + _event.RunDateUTC);

                                        writer.WriteEvent(_event);
                                    }
                                }
                            }
                            while (moreData && !isFirstRun);
                        }

                        // The temporary file is kept only when at least one event was written.
                        if (minTime != DateTime.MaxValue && maxTime != DateTime.MinValue)
                        {
                            // The final name comes from ConstructAALFileName, built from the
                            // earliest and latest event times and the server name.
                            var newFile = System.IO.Path.Combine(aalFilesDir,
                                AALRepositoryManager.ConstructAALFileName(minTime, maxTime, exchangeServer, false));

                            File.Move(tempFile, newFile);
                            Trace.TraceInformation("new aal file created: " + newFile);

                            // When the bookmark event was not reached, the warning reports the
                            // hours between the bookmark and the earliest collected event; a
                            // bookmark at 10:00 and an earliest event at 16:40 gives 6, because
                            // the cast truncates.
                            if (!isFirstRun && !needToCollectionLastEvents)
                            {
                                var warn = string.Format("Event log has been rolled-over on server {0}. " +
                                    "DCS service could not collect some data. " +
                                    "Last collection time is {1} UTC. First acquired event has been acquired at {2} UTC. " +
                                    "Possible data loss is for {3} hours."
                                , exchangeServer, settings.LastCollectedEventRunTime, minTime
                                , (int)(minTime - settings.LastCollectedEventRunTime).TotalHours);

                                Trace.TraceWarning(warn);
                                aalErrorHandler.LogError(warn);
                            }
                        }

                        if (newSettings != null)
                        {
                            // The settings file is written only when the newest event's identity
                            // differs from the stored one, so a run with no new events leaves the
                            // file untouched.
                            if (settings.LastCollectedEventIdentity != newSettings.LastCollectedEventIdentity)
                            {
                                settings.LastCollectedEventIdentity = newSettings.LastCollectedEventIdentity;
                                settings.LastCollectedEventRunTime = newSettings.LastCollectedEventRunTime;
                                savedDataSettings.SaveSettings(settings);
                            }
                        }
                        else if(settings.LastCollectedEventRunTime == DateTime.MinValue)
                        {
                            // to collect events that has been happened during day on the first run
                            settings.LastCollectedEventRunTime = DateTime.MinValue.AddDays(1);
                        }
                    }
                    finally
                    {
                        // After a successful rename the temporary file no longer exists; otherwise
                        // it is deleted here, also when an error occurred.
                        if (File.Exists(tempFile))
                        {
                            FileHelper.DeleteFileSafe(tempFile);
                        }
                        connectionSingleton.CloseExistingConnections();
                    }

                    Trace.TraceInformation("Admin audit log collector finished.");
                }
            }
            catch (Exception e)
            {
                // Reporting matches the other collector: the same record is logged under Exchange
                // servers and then under Active Directory.
                Trace.TraceError(EllavanLoggingRecords.AdminAuditLogCollectFailed, e);

                string message = string.Format(
                    EllavanLoggingRecords.AdminAuditLogCollectFailed, e.Message);

                ServiceRecord rec = new ServiceRecord(
                   message,
                   taskInfo.DomainName,
                   Status.Fail,
                   ProductModule.AdministrativeLogEventCollection.ToString(),
                   ChangeProviderType.ExchangeServers.ToString());

                this.logger.LogRecord(rec);

                rec.Source = ChangeProviderType.ActiveDirectory.ToString();

                this.logger.LogRecord(rec);
            }

            Trace.TraceInformation("Admin audit log collector finished.");
        }

        /// <summary>
        /// Failures are traced and swallowed, so an event whose time zone cannot be corrected is
        /// still written as it is.
        /// </summary>
        private void CorrectEventTimeZone(AALResult._Event a)
        {
            try
            {
                // The password is turned from its secure form into a plain string for this call.
                this.timeZoneCorrector.Correct(taskInfo.DomainName,
                    taskInfo.DataProcessingAccount.UserName,
                    Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(taskInfo.DataProcessingAccount.Password), a);
            }
            catch (Exception e)
            {
                Trace.TraceError("Faied to upload. Exception: {0}", e);
            }
        }
    }
}
