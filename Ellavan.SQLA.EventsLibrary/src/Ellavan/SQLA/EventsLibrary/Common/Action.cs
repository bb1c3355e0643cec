// Written from its callers (the event processors), missing from the tree: the archive's action codes of
// the activity records the SQL trace events become. The numbers are the archive's own codes, as the other
// products' records carry them (103 ActionType: Added 1, Removed 2, Modified 3, Read 7,
// SuccessfulLogon 17, FailedLogon 18).
namespace Ellavan.SQLA.EventsLibrary.Common
{
    /// <summary>The action of a logon or read-access record.</summary>
    public enum Action
    {
        Read = 7,
        Successful = 17,
        Failed = 18
    }

    /// <summary>The action of a row change (DmlEventProcessor).</summary>
    public enum EventCode
    {
        Add = 1,
        Deleted = 2,
        Modified = 3
    }

    /// <summary>Action codes as numbers (NtFailedLogonEventProcessor).</summary>
    public static class ActionTypes
    {
        public const int Failed = (int)Action.Failed;
    }

    /// <summary>
    /// The trace's Permissions column of an object-access event (114), the bits the DML trace filters on
    /// ("Permissions IN (8, 16, 2)").
    /// </summary>
    public enum Permission : long
    {
        Update = 2,
        Insert = 8,
        Delete = 16
    }

    /// <summary>Object types of activity records.</summary>
    public static class ObjectTypes
    {
        public const string Account = "Account";
    }
}
