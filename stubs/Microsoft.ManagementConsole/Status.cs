// Stands in for Microsoft.ManagementConsole.AsyncStatus and SyncStatus (MMC 3.0 SDK): the status
// objects mmc.exe hands to a node's or view's asynchronous and synchronous callbacks. No member is
// called on them.
namespace Microsoft.ManagementConsole
{
    public class AsyncStatus
    {
    }

    public class SyncStatus
    {
    }
}
