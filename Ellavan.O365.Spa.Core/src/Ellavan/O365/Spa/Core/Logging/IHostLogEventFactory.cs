/*
 * Declares the host's factory for LogEventInfo objects. It adds service lifecycle and collection
 * outcome events to the config synchronizer, data set reader, temporary repository deletion and
 * email sender event factories it inherits, so one implementation serves all of them.
 */
namespace Ellavan.O365.Spa.Core.Logging
{
    public interface IHostLogEventFactory : Ellavan.Spa.Common.Core.Logging.IConfigSynchronizerLogEventFactory,
        Ellavan.Spa.Common.Core.Logging.IDataSetReaderLogEventFactory,
        Ellavan.Spa.Common.Core.Logging.IDeleteRepoTempLogEventFactory,
        Ellavan.Spa.Common.Core.Logging.IEmailSenderLogEventFactory
    {
        #region Service lifecycle events
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetStartServiceEvent();
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetStopServiceEvent();
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetServiceUnexpectedError(string errorMsg);
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetUnexpectedError(string errorMsg);
        #endregion

        #region Collection process events
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionStartEvent();
        /// <summary>
        /// Each collection outcome (error, warning or success) has its own getter, so callers
        /// choose the event instead of passing a status.
        /// </summary>
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionCompleteErrorEvent();
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionCompleteWarningEvent();
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetCollectionCompleteSuccessEvent();
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetIncompleteSyncTaskEvent();
        #endregion
    }
}
