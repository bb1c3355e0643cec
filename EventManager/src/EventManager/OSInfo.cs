// Part of EventManager, missing from the tree and written from its callers: the operating-system
// facts the collector reports for a computer (EventCollectorEx fills them, EventAlertProcessor
// writes them into the alert file).
namespace EventManager
{
    public class OSInfo
    {
        public string Domain = string.Empty;
        public string FullName = string.Empty;
        public int Type;
        public int VersionMajor;
        public int VersionMinor;
    }
}
