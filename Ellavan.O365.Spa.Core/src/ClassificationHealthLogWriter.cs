/*
 * Writes classification failures to the health log: each exception passed to AppendError is stored
 * as one error record for a sensitive data item.
 */
using System;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.O365.Spa.Core.DataClassification.HealthLog;

internal sealed class ClassificationHealthLogWriter : IClassificationHealthLogWriter
{
    private readonly IHealthDataProvider _healthLog;

    public ClassificationHealthLogWriter(IHealthDataProvider healthLog)
    {
        _healthLog = healthLog;
    }

    public void AppendError(Exception ex)
    {
        // Only the exception's message goes into the record.
        _healthLog.AppendRecord(EventsHelper.ReceiveSensitiveDataItemError(ex.Message));
    }
}
