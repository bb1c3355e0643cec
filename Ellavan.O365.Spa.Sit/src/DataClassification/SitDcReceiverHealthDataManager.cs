/*
 * Sends errors from the SIT data classification receiver to both the Sit logger and the SPO
 * container status. A common error becomes one container-level classification failure. Item errors
 * produce one log line and one item failure per key, and all of them carry the same last error.
 */
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.O365.Spa.DcLib.Storage;
using Ellavan.O365.Spa.Sit.Status;
using Ellavan.Spa.Common.Core.Configurations;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.DataClassification;

internal class SitDcReceiverHealthDataManager : DcReceiverHealthDataManagerBase
{
    readonly ISpoContainerStatus _spoContainerStatus;

    public SitDcReceiverHealthDataManager(SitDcReceiverManager sitDcReceiverManager, ISpoContainerStatus spoContainerStatus)
        : base(
            sitDcReceiverManager,
            LogManager.GetLogger(Core.LoggerName.Sit))
    {
        _spoContainerStatus = spoContainerStatus;
    }

    protected override void WriteCommonError(ErrorInfo<ErrorTarget> errorInfo)
    {
        logger.Error(errorInfo.LastError);
        _spoContainerStatus.AddClassificationContainerFailed(errorInfo.LastError);
    }

    /// <summary>
    /// An empty key sequence logs nothing and records nothing, even though an error occurred.
    /// </summary>
    protected override void WriteItemsError(ErrorInfo<ErrorTarget> errorInfo, IEnumerable<HostItemKey> keys)
    {
        foreach (var item in keys)
        {
            logger.Error($"Encounter issue with Item {item.ItemId} {Environment.NewLine}{errorInfo.LastError.Message}");
            // Every key is paired with the same LastError, so errors are not distinguished per
            // item.
            _spoContainerStatus.AddClassificationItemFailed(errorInfo.LastError, item);
        }
    }
}
