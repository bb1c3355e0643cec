/*
 * Writes a snapshot of the process and host to the class logger in three Info lines. The first
 * holds the process id. The second combines OS, user, processor, memory, framework and time zone
 * details. The third holds the application version from the supplied product info.
 */
using System;
using System.Globalization;
using Common.Logging;

namespace Ellavan.Spa.Common.Core.Logging
{
    public static class SystemInfoLogger
    {
        public static void LogCommonInfo(IProductInfo productInfo)
        {
            if (productInfo == null)
            {
                // Checked before any line is written, so a null argument logs nothing.
                throw new ArgumentNullException("productInfo");
            }

            var cultureInfo = CultureInfo.InvariantCulture;
            var nowLocal = DateTime.Now;
            // Taken for the current local time, so it already includes daylight saving.
            var utcOffset = TimeZoneInfo.Local.GetUtcOffset(nowLocal);

            _logger.Info("PID: " + System.Diagnostics.Process.GetCurrentProcess().Id);
            // Numbers use the invariant culture. Only TimeSpan.Hours is shown, so minutes are
            // dropped: an offset of +05:30 appears as 5. The memory figures come from SystemInfo
            // in megabytes, and total physical memory shows 0 when it cannot be read.
            _logger.Info(
                "Current OS version: " + Environment.OSVersion
                + ", OS Architecture: " + SystemInfo.GetOsArchitecture()
                + ", Machine name: " + Environment.MachineName
                + ", User domain name: " + Environment.UserDomainName
                + ", User name: " + Environment.UserName
                + ", User interactive: " + Environment.UserInteractive
                + ", Number of processors: " + Environment.ProcessorCount.ToString(cultureInfo)
                + ", Total physical memory, MB: " + SystemInfo.GetTotalPhysicalMemory().ToString(cultureInfo)
                + ", Process current memory, MB: " + SystemInfo.GetProcessCurrentMemory().ToString(cultureInfo)
                + ", Process peak memory, MB: " + SystemInfo.GetProcessPeakMemory().ToString(cultureInfo)
                + ", Current framework version: " + Environment.Version
                + ", UTC offset, hours: " + utcOffset.Hours.ToString(cultureInfo)
                + ", DST: " + nowLocal.IsDaylightSavingTime());
            _logger.Info("Application version:" + productInfo.Version);
        }

        #region Private fields

	    private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
