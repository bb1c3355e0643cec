using Ellavan.Common.Sit.Cancellation;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Moves the instance's collected event files into the audit archive (the on-premises
    /// counterpart of Ellavan.O365.Spa.Core.AuditArchive.IAuditArchiveManager).
    /// </summary>
    public interface IAuditArchiveManager
    {
        void MoveToArchive(CancellationToken cancellationToken);

        /// <summary>The move flag decides whether the queued file is moved or copied.</summary>
        void AddFileToQueue(string fileName, bool move);
    }
}
