// Missing from the tree; written from its callers (AuditCoreChangesUploader here; 026 has the same
// call): the check on an optional token. Kept internal to this assembly so that it does not hide the
// framework's System.Threading.CancellationToken elsewhere.
using Ellavan.Common.Services.Threading;

namespace Ellavan.Auditing.Workflow
{
    internal static class CancellationToken
    {
        /// <summary>
        /// Throws once cancellation has been requested; a null token means the work cannot be
        /// cancelled.
        /// </summary>
        internal static void ThrowIfCancellationRequested(ICancellationToken token)
        {
            token?.ThrowIfCancellationRequested();
        }
    }
}
