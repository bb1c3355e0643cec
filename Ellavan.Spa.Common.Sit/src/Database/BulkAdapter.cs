/*
 * Exposes a Bulk.IBulkInitiator through the SitLib upload IBulkInitiator interface, forwarding
 * InitBulk, DeinitBulk and Dispose unchanged to the wrapped instance, which must not be null.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Database
{
    class BulkAdapter : Ellavan.Common.SitLib.Upload.IBulkInitiator
    {
        readonly Bulk.IBulkInitiator _bulkInitiator;

        public BulkAdapter(Bulk.IBulkInitiator bulkInitiator)
        {
            this._bulkInitiator = bulkInitiator ?? throw new ArgumentNullException("bulkInitiator");
        }

        public void InitBulk(Action onFirstEnter)
        {
            this._bulkInitiator.InitBulk(onFirstEnter);
        }

        public void DeinitBulk(Action onLastExit)
        {
            this._bulkInitiator.DeinitBulk(onLastExit);
        }

        public void Dispose()
        {
            this._bulkInitiator.Dispose();
        }
    }
}
