/*
 * Wraps a CancellationTokenSource behind Common.ICancellationTokenSource. Reading Token builds a
 * CancellationTokenAdapter, which other adapters can unwrap back to the real token. Cancel writes
 * a message through a static LogAction hook, if one is set, and then cancels. Dispose disposes the
 * wrapped source.
 */
using System;
using System.Threading;

namespace Ellavan.Spa.Common.Sit.Deprecated.Adapter
{
    class CancellationTokenSourceAdapter : Common.ICancellationTokenSource, IDisposable
    {
        private CancellationTokenSource mCancellationTokenSource;

        #region Constructor

        public CancellationTokenSourceAdapter(CancellationTokenSource cts)
        {
            if (cts == null)
            {
                throw new ArgumentNullException(nameof(cts));
            }

            this.mCancellationTokenSource = cts;
        }

        #endregion

        #region ICancellationTokenSource

        public bool IsCancellationRequested => mCancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// Each read builds a new wrapper, but all wrappers share the same underlying source, so
        /// one Cancel is seen by every one of them.
        /// </summary>
        public Common.ICancellationToken Token => new CancellationTokenAdapter(mCancellationTokenSource.Token);

        public void Cancel()
        {
            LogAction?.Invoke("Requested CANCELLATION of SIT import.");
            mCancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            mCancellationTokenSource.Dispose();
        }

        #endregion

        /// <summary>
        /// Static, so a single assignment applies to every instance; while it is null, Cancel logs
        /// nothing.
        /// </summary>
        private static Action<string> m_logAction;

        public static Action<string> LogAction
        {
            get { return m_logAction; }
            set
            {
                m_logAction = value;
            }
        }
    }
}
