// Part of Ellavan.AuditCoreHelpers, missing from the tree and written from its caller
// (DataCollectionCommandSubscriptionHelper). The stop command is named "Stop", as the collectors that
// write and read it elsewhere in the tree name it (StopCommandName).
namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    internal static class CommandsNames
    {
        public const string STOP_COMMAND = "Stop";
    }
}
