/*
 * Translates a component execution state into the data-collection state that the status writer
 * accepts.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.DataCollectionStatus;
using Ellavan.Common.ComponentStatus;

internal sealed class StatusMapper
{
    internal static ManagedObjectsDataCollectionState MapExecutionState(ComponentExecutionState state)
    {
        ManagedObjectsDataCollectionState result;
        switch (state)
        {
            case ComponentExecutionState.RunInProgress:
                result = ManagedObjectsDataCollectionState.RunInProgress;
                break;
            case ComponentExecutionState.Completed:
                result = ManagedObjectsDataCollectionState.Completed;
                break;
            case ComponentExecutionState.Failed:
                result = ManagedObjectsDataCollectionState.Failed;
                break;
            // A partial completion is written as Completed, so after mapping it cannot be told
            // apart from a full run.
            case ComponentExecutionState.CompletedPartially:
                result = ManagedObjectsDataCollectionState.Completed;
                break;
            // Any state not listed above, including an undefined enum value, also becomes
            // Completed instead of throwing.
            default:
                result = ManagedObjectsDataCollectionState.Completed;
                break;
        }
        return result;
    }
}
