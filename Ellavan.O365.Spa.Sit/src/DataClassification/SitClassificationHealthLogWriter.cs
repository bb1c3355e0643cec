/*
 * Adapts the classification health log to the SPO container status. Each error appended is
 * recorded as a failed classification item with no item key.
 */
using Ellavan.O365.Spa.Core.DataClassification.HealthLog;
using Ellavan.O365.Spa.Sit.Status;
using System;

namespace Ellavan.O365.Spa.Sit.DataClassification;

internal class SitClassificationHealthLogWriter : IClassificationHealthLogWriter
{
    readonly ISpoContainerStatus _spoContainerStatus;

    public SitClassificationHealthLogWriter(ISpoContainerStatus spoContainerStatus)
    {
        _spoContainerStatus = spoContainerStatus;
    }

    public void AppendError(Exception e)
    {
        _spoContainerStatus.AddClassificationItemFailed(e);
    }
}
