/*
 * Decorates another ISiteCollectionWriter by announcing each output path through onPackageCallback
 * before any work is done for it. For metrics the callback receives the metrics path and then the
 * base writer's SetMetrics runs. For consumers, CreateConsumerProxy takes a factory, so the
 * callback fires before the consumer is even created. The callback thus runs ahead of the write,
 * the reverse of the archive writer, which copies after writing.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    internal partial class SiteCollectionWriterArchiveOnRootObjectDispose : ISiteCollectionWriter, IDisposable
    {
        private readonly ISiteCollectionWriter baseWriter;
        private readonly SiteCollectionPath siteCollectionPath;
        private readonly Action<string> onPackageCallback;

        private bool isDisposed = false;

        public SiteCollectionWriterArchiveOnRootObjectDispose(ISiteCollectionWriter baseWriter, SiteCollectionPath siteCollectionPath, Action<string> onPackageCallback)
        {
            this.baseWriter = baseWriter ?? throw new ArgumentNullException(nameof(baseWriter));
            this.siteCollectionPath = siteCollectionPath ?? throw new ArgumentNullException(nameof(siteCollectionPath));
            // All three arguments are required, and a null throws ArgumentNullException with the
            // parameter name.
            this.onPackageCallback = onPackageCallback ?? throw new ArgumentNullException(nameof(onPackageCallback));
        }

        public void SetMetrics(SiteCollectionMetrics metrics)
        {
            CheckDisposed();
            Execute(this.baseWriter.SetMetrics, metrics, this.siteCollectionPath.Metrics);
        }

        public void Dispose()
        {
            // Only this wrapper's flag is set; unlike the archive writer, the base writer is not
            // disposed here.
            this.isDisposed = true;
        }

        private void Execute<T>(Action<T> action, T arg, string path)
        {
            // If the callback throws, the base action never runs, so nothing is written for that
            // path.
            this.onPackageCallback.Invoke(path);
            action(arg);
        }

        private IDisposableConsumer<T> CreateConsumerProxy<T>(Func<IDisposableConsumer<T>> consumer, string path)
        {
            this.onPackageCallback.Invoke(path);
            // The consumer is built only after the callback returns, and ownership of it passes
            // straight to the caller.
            return consumer();
        }

        private void CheckDisposed()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException(null);
        }

    }
}
