// Written for 158 from its callers (missing from the tree): the state texts of a data-collection
// status (DataCollectionStatusDto) and of a collector task (175 MailSender).
namespace Ellavan.UAVR.ConfigurationModel
{
    public static class ConnectionResult
    {
        public static class Status
        {
            public const string OK = "OK";
            public const string Unknown = "Unknown";
        }
    }
}

namespace Ellavan.UAVR.ConfigServer.Statuses
{
    /// <summary>The status texts of a collector task (175 MailSender compares item statuses with them).</summary>
    public static class TaskStatusStrings
    {
        public const string FailStatusString = "Failed";
        public const string SuccessStatusString = "Success";
    }
}
