/*
 * Reports problems met while building historical sessions on local storage as status entries. A
 * missing snapshot, skipped creation and a failure to delete broken sessions become warnings. Only
 * a failed snapshot check is recorded as an error. Message texts come from the Status alias, which
 * points at the project's resource strings rather than at a status type.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using Keys;
    using static OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
    using Sessions.Session.Historical;
    using Sessions.Session.Zero;
    using Sit.Status;
    using Status = Properties.Resources;


    class CreateHistoricalSessionOnLocalStorageServiceLogStatus : OperationServiceCoreLogStatus
                                                                , ILog
    {
        #region CTORS
        public CreateHistoricalSessionOnLocalStorageServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// Formats the resource text with the item's Name as its first placeholder argument, so the
        /// warning names the item that had no suitable snapshot.
        /// </summary>
        public void HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(ItemKey item)
            => statusRegistrator.AddWarning(String.Format(Status.HistoricalSessionSnapshotHasNotBeenFound
                                                         , item.Name));

        /// <summary>
        /// Neither list is used. The warning is a fixed resource string, so it carries no count or
        /// keys of the missed snapshots.
        /// </summary>
        public void HistoricalSessionCreationHasBeenMissed(IList<ZeroSessionSnapshotKey> missedZeroSessionSnapshots
                                                          , IList<HistoricalSessionSnapshotKey> missedHistoricalSessionSnapshots) 
            => statusRegistrator.AddWarning(Status.HistoricalSessionCreationHasBeenMissed);


        /// <summary>
        /// This is the only member in this class that records an error rather than a warning. The
        /// snapshot key is not forwarded.
        /// </summary>
        public void CheckSnapshotFailed(ZeroSessionSnapshotKey zeroSessionSnapshot
                                       , Exception exception) 
            => statusRegistrator.AddError(exception);
        
        /// <summary>
        /// The session key is dropped, and only the exception is recorded as a warning.
        /// </summary>
        public void DeleteBrokenHistoricalSessionsFailed(Sessions.ContainerSessions.SessionKey session
                                                        , Exception exception) 
            => statusRegistrator.AddWarning(exception);

        #endregion ILog members

    }
}
