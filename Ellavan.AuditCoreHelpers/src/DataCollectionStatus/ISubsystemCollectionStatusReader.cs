/*
 * Reads the parts of a subsystem's collection status one at a time, each reporting whether a value
 * was available.
 */
using System;

namespace Ellavan.AuditCoreHelpers.DataCollectionStatus
{
    public interface ISubsystemCollectionStatusReader
    {
        bool TryReadDescription(out string description);

        bool TryReadDateTime(out DateTime statusDateTime);

        bool TryReadState(out ManagedObjectsDataCollectionState state);

        bool TryReadDataCollectionResult(out DataCollectionResult result);
    }
}
