/*
 * Wraps a System.Threading.CancellationToken behind the Common.ICancellationToken interface, and
 * every member forwards to the wrapped token.
 */
using System.Threading;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class CancellationTokenAdapter : Common.ICancellationToken
    {
        /// <summary>
        /// CancellationToken is a struct, so this holds a copy, but the copy still refers to the
        /// same source and sees its cancellation.
        /// </summary>
        private readonly CancellationToken mInternalToken;

        #region Constructor

        /// <summary>
        /// Target is what AuditDatabaseSnapshotReaderAdapter unwraps to hand a real token to the
        /// uploader.
        /// </summary>
        public CancellationTokenAdapter(CancellationToken internalToken)
        {
            this.mInternalToken = internalToken;
        }

        #endregion

        #region ICancellationToken

        public bool IsCancellationRequested => Target.IsCancellationRequested;

        public WaitHandle WaitHandle => Target.WaitHandle;

        public void ThrowIfCancellationRequested()
        {
            Target.ThrowIfCancellationRequested();
        }

        #endregion

        #region Internal

        /// <remarks>
        /// For internal usage only.
        /// </remarks>
        internal CancellationToken Target => mInternalToken;

        #endregion
    }
}
