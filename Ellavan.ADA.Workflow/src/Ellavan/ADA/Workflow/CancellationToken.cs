// Missing from the tree; written from its callers (AuditCoreChangesUploader, ProviderChangeCollector,
// SummaryProviderEventProcessor): the checks on an optional token, as 030 has for its own uploader.
// Internal, so that it does not hide System.Threading.CancellationToken elsewhere.
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.Workflow
{
    internal static class CancellationToken
    {
        /// <summary>Throws once cancellation has been requested; a null token cannot be cancelled.</summary>
        internal static void ThrowIfCancellationRequested(ICancellationToken token)
        {
            token?.ThrowIfCancellationRequested();
        }

        /// <summary>True once cancellation has been requested; a null token is never cancelled.</summary>
        internal static bool Canceled(ICancellationToken token)
        {
            return token != null && token.IsCancellationRequested;
        }
    }
}
