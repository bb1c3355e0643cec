/*
 * Contract for saving to the database either a full snapshot, of plain or of security objects, or
 * a list of changes; every call takes an optional cancellation token that defaults to null.
 */
using System.Collections.Generic;
using Ellavan.Common.Services.Threading;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepGeneralWorkflow
    {
        void SaveSnapshotToDatabase(List<IConfRepObject> ObjectsList, ICancellationToken cancellationToken = null);
        void SaveSnapshotToDatabase(List<IConfRepSecurityObject> ObjectsList, ICancellationToken cancellationToken = null);
        void SaveChangesToDatabase(List<IConfRepChange> ChangedObjectsList, ICancellationToken cancellationToken = null);
    }
}
