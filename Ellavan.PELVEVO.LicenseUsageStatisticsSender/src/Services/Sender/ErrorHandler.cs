/*
 * Limits how often a failed license usage send reaches the event log, using a last-failure date
 * kept through the configuration accessor. A success deletes that date. The first failure after
 * that only saves the date. A later failure writes an event log entry, and renews the date, only
 * once the calendar day is more than two days after the saved one.
 */
using System;
using System.Diagnostics;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.ConfigurationAccessors;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using EllaVan.ChangeReporterConfigurator;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal sealed class ErrorHandler : IErrorHandler
    {
        private readonly IConfigurationAccessor _configurationAccessor;
        private readonly IEventLogger _eventLogger;

        public ErrorHandler(IConfigurationAccessor configurationAccessor, IEventLogger eventLogger)
        {
            _configurationAccessor = configurationAccessor;
            _eventLogger = eventLogger;
        }

        public void WriteSuccess()
        {
            DeleteLastFailureRecord();
        }

        /// <summary>
        /// When no date is stored or it cannot be parsed, the failure is only recorded and nothing
        /// is logged. This first failure after a success therefore never reaches the event log.
        /// </summary>
        public void WriteError(Exception exception)
        {
            if (!TryGetLastFailureDateTime(out var lastErrorTime))
            {
                Trace.TraceInformation("Last failure record not found.");
                SaveLastFailureRecord();
                return;
            }

            var needToWriteEventLog = NeedToWriteEventLog(lastErrorTime);

            if (!needToWriteEventLog)
            {
                Trace.TraceInformation("Need to wait 2 days from the last failure.");
                return;
            }

            SaveLastFailureRecord();

            Trace.TraceInformation("Writing the message to the events log.");
            _eventLogger.LogError(
                LicenseUsageSenderErrors.UnableSendLicenseUsageRequestError,
                exception.Message, LicenseSendUrl.Host);
        }

        /// <summary>
        /// Compares calendar dates only. A failure saved on the 1st allows logging from the 4th: on
        /// the 3rd, 3 &gt; 1 + 2 is false.
        /// </summary>
        private static bool NeedToWriteEventLog(DateTime lastErrorTime)
        {
            var now = DateTime.Now;
            Trace.TraceInformation("Comparison dates lastErrorDate:{0} <> currDate{1}",
                lastErrorTime.Date, now.Date);

            return now.Date > lastErrorTime.Date.AddDays(2);
        }

        /// <summary>
        /// Stored as a short date string in the current culture. TryGetLastFailureDateTime parses
        /// it back with DateTime.TryParse.
        /// </summary>
        private void SaveLastFailureRecord()
        {
            var record = DateTime.Now;

            Trace.TraceInformation("Saving last failure record date = {0}", record.ToShortDateString());

            _configurationAccessor.SetValue(
                RegistryValueNames.LastFailureSendingDate, record.ToShortDateString());
        }

        private void DeleteLastFailureRecord()
        {
            Trace.TraceInformation("Removing the last failure record.");

            // Deletes only when a value exists, so a success with no failure on record does
            // nothing.
            if (!_configurationAccessor.TryGetValue<string>(
                    RegistryValueNames.LastFailureSendingDate, out _))
            {
                return;
            }

            _configurationAccessor.DeleteValue(RegistryValueNames.LastFailureSendingDate);
        }

        /// <summary>
        /// The output is preset to now, but any false result makes WriteError ignore it.
        /// </summary>
        private bool TryGetLastFailureDateTime(out DateTime dateTimeResult)
        {
            dateTimeResult = DateTime.Now;

            if (!_configurationAccessor.TryGetValue<string>(
                    RegistryValueNames.LastFailureSendingDate, out var record) ||
                string.IsNullOrEmpty(record))
            {
                return false;
            }

            return DateTime.TryParse(record, out dateTimeResult);
        }
    }
}
