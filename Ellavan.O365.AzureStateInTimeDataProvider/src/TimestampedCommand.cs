/*
 * Extends CommonCommand with a scan time that callers store and read back through a plain getter
 * and setter pair.
 */
using System;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCore;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport;

internal sealed class TimestampedCommand : CommonCommand
{
    /// <summary>
    /// Holds DateTime.MinValue until SetTimestamp runs.
    /// </summary>
    private DateTime _scanTime;

    public DateTime GetTimestamp()
    {
        return _scanTime;
    }

    public void SetTimestamp(DateTime value)
    {
        _scanTime = value;
    }
}
