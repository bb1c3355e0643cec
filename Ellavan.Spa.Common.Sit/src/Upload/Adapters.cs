/*
 * Adapts two of this project's types to Ellavan.Common.SitLib interfaces by forwarding each call
 * to the wrapped object.
 */
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using System;

namespace Ellavan.Spa.Common.Sit.Upload
{
    /// <summary>
    /// Forwards the init and deinit callbacks to the wrapped initiator and owns it: disposing the
    /// adapter disposes the initiator once, and the isDisposed flag makes any later Dispose do
    /// nothing.
    /// </summary>
    internal class BulkInitiatorAdaper : Ellavan.Common.SitLib.Upload.IBulkInitiator, IDisposable
    {
        Ellavan.Spa.Common.Sit.Database.Bulk.IBulkInitiator bulkInitiator;
        Boolean isDisposed;

        public BulkInitiatorAdaper(Ellavan.Spa.Common.Sit.Database.Bulk.IBulkInitiator x) { bulkInitiator = x; }

        public void DeinitBulk(Action x) { bulkInitiator.DeinitBulk( x ); }
        public void InitBulk  (Action x) { bulkInitiator.InitBulk  ( x ); }

        protected virtual void Dispose(Boolean x)
        {
            if (!isDisposed)
            {
                if (x)
                {
                    bulkInitiator.Dispose();
                }

                isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose( true );
        }
    }

    internal class CancellationTokenAdapter : Ellavan.Common.SitLib.Utils.ICancellationToken
    {
        /// <summary>
        /// CancellationToken is a struct, so this field holds a copy, but copies share one source,
        /// so a cancellation requested later is still seen here.
        /// </summary>
        System.Threading.CancellationToken cancellationToken;

        public CancellationTokenAdapter(System.Threading.CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        public Boolean                       IsCancellationRequested => cancellationToken.IsCancellationRequested;
        public System.Threading.WaitHandle   WaitHandle              => cancellationToken.WaitHandle            ;

        public void ThrowIfCancellationRequested()
        {
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
