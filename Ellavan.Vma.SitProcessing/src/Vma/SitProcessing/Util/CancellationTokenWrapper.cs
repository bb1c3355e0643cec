/*
 * Exposes a CancellationToken through ICancellationToken, with an optional foreign token that,
 * once set, replaces the constructor token for every cancellation check and for the wait handle.
 */
using Ellavan.Common.SitLib.Utils;
using System.Threading;

namespace Ellavan.Vma.SitProcessing.Util
{
    public class CancellationTokenWrapper : ICancellationToken
    {
        public CancellationTokenWrapper(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        private CancellationToken? Foreign { get; set; }
        /// <summary>
        /// Write-only; assigning null makes every member fall back to the constructor token.
        /// </summary>
        public CancellationToken? ForeignToken
        {
            set { Foreign = value; }
        }

        public bool IsCancellationRequested =>
            Foreign.HasValue
            ? Foreign.Value.IsCancellationRequested
            : CancellationToken.IsCancellationRequested;

        public void ThrowIfCancellationRequested()
        {
            if (Foreign.HasValue)
                Foreign.Value.ThrowIfCancellationRequested();
            else
                CancellationToken.ThrowIfCancellationRequested();
        }

        public WaitHandle WaitHandle =>
            Foreign.HasValue
            ? Foreign.Value.WaitHandle
            : CancellationToken.WaitHandle;
    }
}
