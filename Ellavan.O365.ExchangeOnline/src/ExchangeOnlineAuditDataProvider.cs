/*
 * Turns newly read admin audit log events into Change records and remembers how far processing
 * got. The constructor loads the saved marker. CollectAuditData then reads events through
 * GetActualEvents until it reaches that marker, converts events with EventId 0, keeps events with
 * EventId 1 for logging, and finally saves the first event read as the new marker. Because it is
 * an iterator, none of this runs until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Workflow.Interfaces;
using Ellavan.Common.Services.IO;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeOnline.AALEventProcessing;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline

{
    internal class ExchangeOnlineAuditDataProvider : IAuditDataProvider<Change>
    {
        private readonly IObjectReader<AdminAuditLogEvent> _reader;

        private readonly IObjectReader<TenantMetadataContainer> m_MetadataReader;


        private readonly DataCollectionSettingsManager m_SettingsManager;

        private readonly AdminAuditLogRepositoryPathManager m_RepositoryPathManager;

        private readonly ILogger m_logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeOnlineAuditDataProvider"/> class.
        /// </summary>
        /// <param name="collectorId"> Specified Exchunge Online collector ID. </param>
        /// <param name="shortTermArchivePath"> Specified Exchunge Online short-term archive path. </param>
        /// <param name="logger"> Specified logger. </param>
        public ExchangeOnlineAuditDataProvider(Guid collectorId,
            string shortTermArchivePath,
            ILogger logger = null)
        {
            
            this.m_SettingsManager = new DataCollectionSettingsManager(collectorId, shortTermArchivePath);
            // Load must run before CollectAuditData because Settings is null until then. With no
            // settings file, EventIdentity is null and EventDate is DateTime.MinValue, so every
            // event is read unless one carries both of those values.
            this.m_SettingsManager.Load();

            this._reader = AdminAuditLogFactory.CreateAuditLogReader(collectorId, shortTermArchivePath);

            this.m_RepositoryPathManager = new AdminAuditLogRepositoryPathManager(collectorId, shortTermArchivePath);

            this.m_MetadataReader =
                TenantMetadataStorageHelper.CreateMetadataReader(collectorId,
                    this.m_RepositoryPathManager.GetRepositoryPath());
            this.m_logger = logger;
        }

        public IEnumerable<Change> CollectAuditData()
        {
            var metadat = this.m_MetadataReader.Read();
            var adminAuditLogCommand_mapper = new AalEventToChangeConveter(metadat);
            List<AdminAuditLogEvent> lastDayEvents = new List<AdminAuditLogEvent>();
            AdminAuditLogEvent firstEvent = null;
            Trace.TraceInformation(p.da(-2100827881));

            // The first event read becomes the stop marker saved for the next run.
            foreach (var singleEvent in this.GetActualEvents())
            {
                if (firstEvent == null)
                {
                    firstEvent = singleEvent;
                }

                // An EventId 0 event is converted and yielded, and a null result from the
                // converter is dropped. An EventId 1 event is only logged after the loop. Any
                // other id is ignored.
                if (singleEvent.EventId == 0)
                {
                    Change singleChange = adminAuditLogCommand_mapper.Convert(singleEvent);

                    if (singleChange != null)
                    {
                        yield return singleChange;
                    }

                }
                else if (singleEvent.EventId == 1)
                {
                    lastDayEvents.Add(singleEvent);
                }
            }

            // The marker is saved only if at least one event was read, and only once the caller
            // has enumerated to the end. If the caller stops early, nothing is saved and the same
            // events are read again next time.
            if (firstEvent != null)
            {
                this.SaveManagerState(firstEvent);
            }

            // These events are logged after the marker has been saved.
            foreach (var singleEvent in lastDayEvents)
            {
                this.SaveSingleEventProcessingState(singleEvent);
            }
        }

        private IEnumerable<AdminAuditLogEvent> GetActualEvents()
        {
            AdminAuditLogEvent logEvent = _reader.Read();
            DataCollectionSettings actualSettings = this.m_SettingsManager.Settings;


            while (logEvent != null)
            {
                // Reading stops at the first event whose RunDate and Identity both equal the saved
                // marker; that event and all events after it count as already processed. Example:
                // with saved marker (D, A) and events read in the order B, C, A, only B and C are
                // returned.
                if (logEvent.RunDate == actualSettings.EventDate && 
                    logEvent.Identity == actualSettings.EventIdentity)
                {
                    yield break;
                }
                
                yield return logEvent;
                logEvent = _reader.Read();
            }
        }

        private DateTime GetTimeWritten()
        {
            AdminAuditLogRepositoryManager m_FileManager = new AdminAuditLogRepositoryManager(this.m_RepositoryPathManager.GetRepositoryPath());
            var filesArray = m_FileManager.GetFiles();
            // Max throws InvalidOperationException when the repository returns no files.
            return filesArray.Max(e => e.TimeWritten);
        }

        private void SaveSingleEventProcessingState(AdminAuditLogEvent item)
        {
            // The logger is optional; without one, EventId 1 events are still read but nothing is
            // recorded.
            if (this.m_logger != null)
            {
                this.m_logger.LogRecord(new ServiceRecord(item.Info, string.Empty, Status.Success, CollectorResources.EventSource));             
            }
        }

        private void SaveManagerState(AdminAuditLogEvent item)
        {
            // Save the last processed item info.
            m_SettingsManager.Settings.EventIdentity = item.Identity;
            // Identity and RunDate form the pair that GetActualEvents compares against on the next
            // run.
            m_SettingsManager.Settings.EventDate = item.RunDate;
            m_SettingsManager.Settings.PsTimeWritten = this.GetTimeWritten();

            // The marker is written to the settings file right away, while enumeration is still
            // running.
            m_SettingsManager.Save();

            Trace.TraceInformation(p.da(-2100827848));
            Trace.TraceInformation(string.Format(p.da(-2100827661), item.Identity, item.RunDate, m_SettingsManager.Settings.PsTimeWritten));
        }
    }
}
