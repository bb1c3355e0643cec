// Lost enums of Ellavan.Cancellation, written from their callers (the builders, ActivityRecordDirector,
// ActivityRecordNodeHelper writes their names into the record node).
namespace Ellavan.Cancellation.ActivityRecords
{
    internal enum ActionType
    {
        Undefined,
        Added,
        FailedAdd,
        Modified,
        FailedModify,
        Removed,
        FailedRemove,
        Renamed,
        FailedRename,
        Moved,
        FailedMove,
        Read,
        FailedRead,
        SuccessfulLogon,
        FailedLogon,
        Logoff,
    }

    internal enum ObjectType
    {
        Undefined,
        NotAvailable,
        AuditPolicy,
        Data,
        Database,
        Datapump,
        DirectPathAPI,
        Directory,
        FlashbackArchive,
        Function,
        Java,
        Logon,
        MaterializedView,
        Package,
        PackageBody,
        Procedure,
        Profile,
        RMAN,
        Role,
        Table,
        Trigger,
        User,
        View,
    }
}
