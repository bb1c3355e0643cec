/*
 * Produces Change records from MAAPI mailbox audit events and keeps a resume point in the
 * collection settings file. The constructor picks the start time, then opens a loader positioned
 * there. CollectAuditData runs lazily: it filters each event, converts it to a mailbox audit log
 * event, expands that into changes, and stores the last handled event only after the whole
 * sequence has been read. Dispose releases the loader.
 */
using Ellavan.ADA.ExchangeServer.MailboxAuditLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.CloudServices.DataCollectionSettings;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.MailboxAudit.NodeConverters;
using Ellavan.Auditing.Workflow;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.MailboxAudit
{
    public class MaapiExchangeMailboxAuditDataProvider : IAuditDataProvider<Change>, IDisposable
    { 
        private readonly MaapiExchangeEventsLoader eventsLoader;
        private readonly OperationTypeFilter operationTypeFilter;
        private readonly MailboxAuditCollectionSettingsManager settingsManager;
        private readonly MailboxAuditEventToMailboxEventChange changeConverter = new MailboxAuditEventToMailboxEventChange();

        public MaapiExchangeMailboxAuditDataProvider(Guid managedObjectId, string shortTermArchivePath, ExchangeMaapiRepositoryPathManager maapiRepositoryManager, BaseSettings settings, ILogger logger)
        {
            settingsManager = new MailboxAuditCollectionSettingsManager(managedObjectId, shortTermArchivePath);
            settingsManager.Load();

            NombaOnlineSettingsManager nombaOnlineSettingsManager = new NombaOnlineSettingsManager(shortTermArchivePath);
            Ellavan.O365.ExchangeOnline.Settings.NombaOnlineSettings nombaOnlineSettings = nombaOnlineSettingsManager.Load();
            // Only exclusions tagged for the Nomba datastore collection type feed the filter;
            // other excluded operations are ignored here.
            operationTypeFilter = new OperationTypeFilter(nombaOnlineSettings.ExcludedMailboxOperations.Where(operation => operation.AuditLogDataCollectionType == AuditLogDataCollectionType.NombaDatastore));

            // initialization
            if (settingsManager.Settings.TimeWritten >= settingsManager.Settings.MaapiTimeWritten)
            {
                settingsManager.Settings.MaapiEventDate = settingsManager.Settings.EventDate.ToUniversalTime();
                settingsManager.Settings.MaapiTimeWritten = settingsManager.Settings.MaapiEventDate;
            }

            // A MinValue date means no usable start point, so collection starts two days before
            // the current UTC time.
            if (settingsManager.Settings.MaapiEventDate == DateTime.MinValue)
            {
                settingsManager.Settings.MaapiEventDate = DateTime.UtcNow.AddDays(-2);
                settingsManager.Settings.MaapiTimeWritten = settingsManager.Settings.MaapiEventDate;
            }

            // The loader starts from MaapiTimeWritten, not MaapiEventDate; the two are equal only
            // after one of the branches above has run.
            eventsLoader = new MaapiExchangeEventsLoader(maapiRepositoryManager.GetMaapiExchangePath(), settingsManager.Settings.MaapiTimeWritten, settings, logger);
        }

        /// <summary>
        /// The date and identity come from the last converted event, but the time written comes
        /// from the loader. That may include events read after it that were filtered out or failed
        /// conversion. Save then normalizes EventDate to UTC.
        /// </summary>
        private void SaveLastEvent(MaapiExchangeEvent lastEvent)
        {
            settingsManager.Settings.MaapiEventDate = lastEvent.TimeGenerated;
            settingsManager.Settings.MaapiTimeWritten = eventsLoader.MapiLastEventTimeWritten;
            settingsManager.Settings.MaapiEventIdentity = lastEvent.Id.ToString();
            settingsManager.Save();

            Trace.TraceInformation($"MaapiEventIdentity updated in settings file. New {nameof(MaapiExchangeEventsLoader.MapiLastEventTimeWritten)} = '{eventsLoader.MapiLastEventTimeWritten}' New MaapiEventDate = '{lastEvent.TimeGenerated}' New MaapiEventIdentity = '{lastEvent.Id}'.");
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. SaveLastEvent runs only after the
        /// caller has read every change, so stopping early keeps the old resume point and the same
        /// events are read again next time.
        /// </summary>
        public IEnumerable<Change> CollectAuditData()
        {
            Trace.TraceInformation("MaapiExchangeMailboxAuditDataProvider.CollectAuditData");

            MaapiToMailboxAuditLogConverter converter = new MaapiToMailboxAuditLogConverter();

            MaapiExchangeEvent lastEvent = null;
            foreach (MaapiExchangeEvent maapiEvent in eventsLoader.LoadMaapiEvents())
            {
                // A true result means the operation is excluded; excluded events never become
                // lastEvent.
                if (operationTypeFilter.Filter(maapiEvent.Operation))
                    continue;

                MailboxAuditLogEvent mailboxEvent = converter.Convert(maapiEvent);
                // Events the converter cannot map are skipped and do not advance lastEvent.
                if (mailboxEvent == null)
                    continue;
                
                foreach (Change change in changeConverter.Convert(mailboxEvent))
                    yield return change;

                // Set after all of this event's changes have been yielded, so a consumer that
                // stops midway leaves it on the previous event.
                lastEvent = maapiEvent;
            }

            if (lastEvent != null)
                SaveLastEvent(lastEvent);
        }

        public void Dispose()
        {
            eventsLoader.Dispose();
        }
    }
}
