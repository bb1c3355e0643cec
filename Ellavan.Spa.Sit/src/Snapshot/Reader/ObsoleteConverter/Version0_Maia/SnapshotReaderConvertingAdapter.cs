/*
 * Wraps a version-0 snapshot reader and hands out current-format readers built from it. Each Get
 * call pairs the matching sub-reader of the wrapped reader with the matching converter from
 * ISnapshotConverter. The adapter disposes the wrapped reader. After Dispose, the Get methods
 * throw ObjectDisposedException.
 */
using System;
using Ellavan.Spa.Common;
using ObsoleteReader = Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Reader;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
    internal partial class SnapshotReaderConvertingAdapter : ISnapshotReader, IDisposable
    {
        private readonly ISnapshotConverter converter;
        private readonly ObsoleteReader.ISnapshotReader reader;
        /// <summary>
        /// Set only after DisposeReader returns, so if the wrapped reader's Dispose throws, the
        /// flag stays false and a later Dispose call tries again.
        /// </summary>
        private bool disposed;

        public SnapshotReaderConvertingAdapter(ObsoleteReader.ISnapshotReader reader, ISnapshotConverter converter)
        {
            this.reader = Throw.IfNullElseReturn(reader, nameof(reader));
            this.converter = Throw.IfNullElseReturn(converter, nameof(converter));
        }

        /// <summary>
        /// The null check guards against a reader that was never assigned; the constructor itself
        /// never leaves it null.
        /// </summary>
        /// <summary>Lost from the file; written from DisposeReader.</summary>
        public void Dispose()
        {
            if (this.disposed)
                return;

            DisposeReader();
            this.disposed = true;
        }

        private void DisposeReader()
        {
            if (this.reader != null)
            {
                this.reader.Dispose();
            }
        }

        public ICommonSnapshotReader GetCommonSnapshotReader()
        {
            this.ThrowIfDisposed();

            // A new adapter is built on every call; nothing is cached, so two calls give two
            // independent adapters.
            return new CommonSnapshotReaderConvertingAdapter(this.reader.GetCommonSnapshotReader(), this.converter.CommonSnapshotConverter);
        }

        public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
        {
            this.ThrowIfDisposed();

            // The id is passed straight to the wrapped reader without checks here.
            return new SiteCollectionSnapshotReaderConvertingAdapter(this.reader.GetSiteCollectionSnapshotReader(siteCollectionId), this.converter.SiteCollectionSnapshotConverter);
        }

        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                // No object name is supplied to the exception.
                throw new ObjectDisposedException(null);
            }
        }
    }
}
