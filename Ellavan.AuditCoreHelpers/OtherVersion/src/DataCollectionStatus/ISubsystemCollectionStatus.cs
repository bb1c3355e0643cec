/*
 * Splits access to a subsystem's data collection status into a reader, whose Try methods report
 * whether a value could be read, and a writer that stamps a state with the current time.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    //-------------------------------------------------------------------------------
    public interface ISubsystemCollectionStatusReader
    {
        bool TryReadDescription( out string description );
        bool TryReadDateTime( out DateTime statusDateTime );
        bool TryReadState( out ManagedObjectsDataCollectionState state );

        bool TryReadDataCollectionResult( out DataCollectionResult result );
    }

    //-------------------------------------------------------------------------------
    public interface ISubsystemCollectionStatusWriter
    {
        /// <summary>
        /// Only the state and time are always written; a null description or scope map leaves those
        /// parts as they were stored before.
        /// </summary>
        void SetStateOfCurrentTime(ManagedObjectsDataCollectionState state, string description = null, Dictionary<Guid, DataCollectionResult> scopeStatuses = null );
    }

    //-------------------------------------------------------------------------------
    public enum ManagedObjectsDataCollectionState
    {
        /// <summary>
        /// These names are stored as text and parsed back, so renaming a member breaks reading
        /// status saved under the old name.
        /// </summary>
        RunInProgress,
        Completed,
        Failed,
        CompletedPartially
    }
}
