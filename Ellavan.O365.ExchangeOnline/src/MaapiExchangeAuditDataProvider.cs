/*
 * Turns archived Maapi Exchange events into Change records for the auditing workflow and resumes
 * each run from a saved position. The constructor loads the collection settings and compares the
 * Maapi position with the PowerShell position. It then hands the resulting time to
 * MaapiExchangeEventsLoader. CollectAuditData streams each event through two converters and drops
 * any event that either converter turns into null. The position is saved only when the whole
 * sequence has been enumerated, using the last kept event and the loader's file watermark.
 * Disposing the provider disposes the loader, which holds the PowerShell connection and the
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditDataModel;
using Ellavan.O365.ExchangeOnline.AALEventProcessing;
using Ellavan.O365.ExchangeOnline.AdminAuditLogProvider.Converters;
using Ellavan.O365.ExchangeOnline.O365Azure;

namespace Ellavan.O365.ExchangeOnline
{
    public class MaapiExchangeAuditDataProvider : IAuditDataProvider<Change>, IDisposable
    {
        private readonly ILogger _logger;

        private readonly DataCollectionSettingsManager _settingsManager;
        private readonly MaapiExchangeEventsLoader _eventsLoader;
        private readonly TenantMetadataContainer _tenantMetadata;

        public MaapiExchangeAuditDataProvider(
            string tenant,
            ExchangeMaapiRepositoryPathManager repositoryPathManager,
            Guid managedObjectId,
            string shortTermArchivePath,
            BaseSettings settings,
            ILogger logger = null)
        {
            _settingsManager = new DataCollectionSettingsManager(managedObjectId, shortTermArchivePath);
            _settingsManager.Load();
            // When the PowerShell position is at or past the Maapi position, with equal times
            // included, both Maapi fields are reset to the shared EventDate. For example, Ps 10:00
            // and Maapi 09:00 both become EventDate.
            if (_settingsManager.Settings.PsTimeWritten >= _settingsManager.Settings.MaapiTimeWritten)
            {
                _settingsManager.Settings.MaapiEventDate = _settingsManager.Settings.EventDate;
                _settingsManager.Settings.MaapiTimeWritten = _settingsManager.Settings.EventDate;
            }

            // MinValue means there is no position yet, which can also happen when the branch above
            // copied an unset EventDate. Starting two days back limits the first read: a run at
            // noon on day 10 reads from noon on day 8.
            if (_settingsManager.Settings.MaapiEventDate == DateTime.MinValue)
            {
                _settingsManager.Settings.MaapiEventDate = DateTime.UtcNow.AddDays(-2);
                _settingsManager.Settings.MaapiTimeWritten = _settingsManager.Settings.MaapiEventDate;
            }

            // The loader selects files by MaapiTimeWritten, not by MaapiEventDate.
            _eventsLoader = new MaapiExchangeEventsLoader(
                repositoryPathManager.GetMaapiExchangePath(),
                _settingsManager.Settings.MaapiTimeWritten,
                settings,
                logger);

            _tenantMetadata = new TenantMetadataContainer {OrganizationalUnit = tenant};
            _logger = logger;
        }

        /// <summary>
        /// MaapiTimeWritten takes the loader's per-file watermark rather than the event's own time,
        /// so the next run's file lookup starts from the last fully read file.
        /// </summary>
        private void ToggleSettings(MaapiExchangeEvent lastEvent)
        {
            _settingsManager.Settings.MaapiEventDate = lastEvent.TimeGenerated;
            _settingsManager.Settings.MaapiTimeWritten = _eventsLoader.MapiLastEventTimeWritten;
            _settingsManager.Settings.MaapiEventIdentity = lastEvent.Id.ToString();

            _settingsManager.Save();

            Trace.TraceInformation(
                "Saved last Maapi Exchange event written: {0}, Event date: {1}, Id: {2}",
                _eventsLoader.MapiLastEventTimeWritten, lastEvent.TimeGenerated, lastEvent.Id.ToString()
            );
        }

        /// <summary>
        /// This is a deferred iterator: no file is read until the caller enumerates it. If the
        /// caller stops early, the code after the loop never runs and nothing is saved.
        /// </summary>
        public IEnumerable<Change> CollectAuditData()
        {
            Trace.TraceInformation("Getting data from cache. Exchange Maapi");

            var converter = new MaapiToAuditLogEventConverter();
            var converterForChange = new AalEventToChangeConveter(_tenantMetadata);
            MaapiExchangeEvent last = null;

            foreach (var value in _eventsLoader.LoadMaapiEvents())
            {
                var auditLog = converter.Convert(value);

                if (auditLog == null)
                    continue;

                var change = converterForChange.Convert(auditLog);

                if (change == null)
                    continue;

                // Only events that produced a Change move the saved date and Id. Events filtered
                // out at the end still advance the loader's watermark.
                last = value;
                yield return change;
            }

            // If no event produced a Change, the settings are left untouched even though the
            // loader's watermark may have moved.
            if (last != null) ToggleSettings(last);
        }

        public void Dispose()
        {
            _eventsLoader.Dispose();
        }
    }
}
