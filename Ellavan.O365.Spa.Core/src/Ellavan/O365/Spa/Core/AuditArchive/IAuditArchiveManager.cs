/*
 * Contract that queues files by name, with a move flag, and runs a cancellable move to archive.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Core.AuditArchive
{
    public interface IAuditArchiveManager
    {
        void MoveToArchive(CancellationToken cancellationToken);
        void AddFileToQueue(string fileName, bool move);
    }
}
