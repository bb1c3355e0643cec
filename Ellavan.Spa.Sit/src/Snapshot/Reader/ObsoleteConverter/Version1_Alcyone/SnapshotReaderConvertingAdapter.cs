/*
 * Adapts an obsolete Version1_Alcyone snapshot reader to the current ISnapshotReader interface,
 * handing out a new converting adapter for the common part or for a site collection chosen by id.
 * Each call fetches a fresh inner reader from the obsolete reader and pairs it with the matching
 * converter. After Dispose, both getters throw ObjectDisposedException.
 */
using Ellavan.Spa.Common;
using ObsoleteReader = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader;
using System;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
	internal class SnapshotReaderConvertingAdapter : ISnapshotReader, IDisposable
	{
		private readonly ISnapshotConverter converter;
		private readonly ObsoleteReader.ISnapshotReader reader;
		private bool disposed;

		public SnapshotReaderConvertingAdapter(
			ObsoleteReader.ISnapshotReader reader,
			ISnapshotConverter converter)
		{
			this.reader = Throw.IfNullElseReturn(reader, nameof(reader));
			this.converter = Throw.IfNullElseReturn(converter, nameof(converter));
		}

		public ICommonSnapshotReader GetCommonSnapshotReader()
		{
			ThrowIfDisposed();
			return new CommonSnapshotReaderConvertingAdapter(
				reader.GetCommonSnapshotReader(),
				converter.CommonSnapshotConverter);
		}

		public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionID)
		{
			ThrowIfDisposed();
			return new SiteCollectionSnapshotReaderConvertingAdapter(
				reader.GetSiteCollectionSnapshotReader(siteCollectionID),
				converter.SiteCollectionSnapshotConverter);
		}

		/// <summary>Lost from the file; written from DisposeReader.</summary>
		public void Dispose()
		{
			// A repeated call returns early. The flag is set only after DisposeReader returns, so
			// if disposing the inner reader throws, disposed stays false and a later Dispose tries
			// again.
			if (disposed)
				return;

			DisposeReader();
			disposed = true;
		}

		private void DisposeReader()
		{
			if (reader == null)
				return;

			reader.Dispose();
		}

		private void ThrowIfDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(null);
		}
	}
}
