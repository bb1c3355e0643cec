/*
 * Collects snapshots with their item names, then uploads the collected ones under a cancellation
 * token.
 */
using System.Threading;
using Ellavan.O365.Teams.Snapshots;

namespace Ellavan.O365.Teams.SIT.Management
{
    public interface IDatabaseSessionUploader
    {
        void AddSnapshot(SitSnapshot snapshot, string itemName);

        void UploadSession(CancellationToken cancellationToken);
    }
}
