/*
 * Implements the bulk hooks by running each given action at once on the calling thread; it holds
 * nothing, so Dispose is empty.
 */
using System;
using Ellavan.Common.SitLib.Upload;

namespace Ellavan.Vma.SitProcessing.Database
{
    public class BulkInitiator : IBulkInitiator, IDisposable
    {
        public void InitBulk(Action initBulkAction)
        {
            initBulkAction();
        }

        public void DeinitBulk(Action deinitBulkAction)
        {
            deinitBulkAction();
        }

        public void Dispose()
        {
          
        }

    }
}
