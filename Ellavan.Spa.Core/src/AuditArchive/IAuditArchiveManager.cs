using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Spa.Core.Membership;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Moves the instance's collected event files into the audit archive (the on-premises
    /// counterpart of Ellavan.O365.Spa.Core.AuditArchive.IAuditArchiveManager).
    /// </summary>
    public interface IAuditArchiveManager
    {
        void MoveToArchive(CancellationToken cancellationToken);

        /// <summary>A move whose records get the group memberships of the provider the factory makes (none for a null factory).</summary>
        void MoveToArchive(ICreationPolicy<IMembershipProvider> membershipProviderFactory, CancellationToken cancellationToken);

        /// <summary>The move flag decides whether the queued file is moved or copied.</summary>
        void AddFileToQueue(string fileName, bool move);
    }
}
