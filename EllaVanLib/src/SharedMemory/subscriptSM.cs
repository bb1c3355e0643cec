// Part of EllaVanLib, missing from the tree and written from its caller (093 ChangeReporterProvider): the
// names a provider shares with its engine, plain texts made from their own names: the shared-memory
// segment of a managed object's subscription status and its "run" value, and the registry key and values
// of the session-import switches.
namespace EllaVanLib.SharedMemory
{
    public static class subscriptSM
    {
        /// <summary>Prefix of the segment name; the managed object's name follows.</summary>
        public static readonly string SM_SubscribeStatus = "SM_SubscribeStatus_";
        public static readonly string SM_SubscribeStatus_VAlUE_Run = "Run";
        public static readonly string DBImport_KeyPath = "DBImport";
        public static readonly string DBImport_SessionEnable = "SessionEnable";
        public static readonly string DBImport_SessionIncrement = "SessionIncrement";
    }
}
