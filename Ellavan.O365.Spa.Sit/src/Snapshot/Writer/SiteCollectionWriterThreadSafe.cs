/*
 * Guards a wrapped site collection writer so that SetMetrics and Dispose never run at the same
 * time, using one shared lock object, and so that SetMetrics fails with ObjectDisposedException
 * once the writer has been disposed. CreateThreadSafeConsumer wraps a target consumer in
 * DisposableConsumerThreadSafeDecorator.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class SiteCollectionWriterThreadSafe : ISiteCollectionWriter
    {
        public SiteCollectionWriterThreadSafe(ISiteCollectionWriter siteCollectionWriter)
        {
            if (siteCollectionWriter == null)
                throw new ArgumentNullException("siteCollectionWriter");

            _target = siteCollectionWriter;
            _siteCollectionMetricsLocker = new Object();
            _putSiteCollectionSyncObject = new Object();
        }

        public void SetMetrics(SiteCollectionMetrics siteCollectionMetrics)
        {
            // The disposed check sits inside the lock, so a SetMetrics racing with Dispose either
            // finishes before the target is disposed or sees the flag and throws.
            lock (_siteCollectionMetricsLocker)
            {
                if (_isDisposed)
                    throw new ObjectDisposedException(GetType().Name);

                _target.SetMetrics(siteCollectionMetrics);
            }
        }

        public void Dispose()
        {
            // An unlocked fast path for repeated Dispose calls; the check inside the lock below
            // keeps two racing callers from both disposing the target.
            if (_isDisposed)
                return;

            lock (_siteCollectionMetricsLocker)
            {
                if (_isDisposed)
                    return;

                _target.Dispose();
                // Set only after _target.Dispose returns, so if that call throws the flag stays
                // false and a later Dispose tries the target again.
                _isDisposed = true;
            }
        }

        private IDisposableConsumer<T> CreateThreadSafeConsumer<T>(IDisposableConsumer<T> target)
        {
            return new DisposableConsumerThreadSafeDecorator<T>(target);
        }

        private readonly Object _siteCollectionMetricsLocker;
        private readonly Object _putSiteCollectionSyncObject;

        private readonly ISiteCollectionWriter _target;

        private Boolean _isDisposed;
    }
}
