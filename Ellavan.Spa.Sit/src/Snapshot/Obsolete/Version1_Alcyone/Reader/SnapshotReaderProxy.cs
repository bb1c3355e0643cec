/*
 * Wraps another snapshot reader and sends each of its three calls through a settable delegate. By
 * default each delegate forwards to the wrapped reader, so a caller can change one call's
 * behaviour without touching the others. The wrapped reader is fixed at construction and handed to
 * whichever delegate runs.
 */
using System;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader
{
	internal class SnapshotReaderProxy : ISnapshotReader
	{
		private readonly ISnapshotReader _snapshotReader;

		public SnapshotReaderProxy(ISnapshotReader snapshotReader)
			: this()
		{
			// Null is rejected here, after the chained private constructor has already installed
			// the forwarding defaults.
			_snapshotReader = Throw.IfNullElseReturn(snapshotReader, nameof (snapshotReader));
		}

		private SnapshotReaderProxy()
		{
			// The defaults pass straight through to the wrapped reader, and the site collection id
			// reaches it unchanged.
			GetCommonSnapshotReaderProxy = snapshotReader => snapshotReader.GetCommonSnapshotReader();
			GetSiteCollectionSnapshotReaderProxy = (snapshotReader, siteCollectionId) => snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId);
			DisposeProxy = snapshotReader => snapshotReader.Dispose();
		}

		#region GetCommonSnapshotReaderProxy
		
		/// <summary>
		/// Replacing this changes what GetCommonSnapshotReader returns; a null value makes that
		/// call throw when invoked.
		/// </summary>
		public Func<ISnapshotReader, ICommonSnapshotReader> GetCommonSnapshotReaderProxy { get; set; }

		public ICommonSnapshotReader GetCommonSnapshotReader()
		{
			return GetCommonSnapshotReaderProxy.Invoke(_snapshotReader);
		}

		#endregion

		#region GetSiteCollectionSnapshotReaderProxy
		
		public Func<ISnapshotReader, int, ISiteCollectionSnapshotReader> GetSiteCollectionSnapshotReaderProxy { get; set; }

		public ISiteCollectionSnapshotReader GetSiteCollectionSnapshotReader(int siteCollectionId)
		{
			return GetSiteCollectionSnapshotReaderProxy.Invoke(_snapshotReader, siteCollectionId);
		}

		#endregion

		#region IDisposable
		
		public Action<ISnapshotReader> DisposeProxy { get; set; }

		public void Dispose()
		{
			DisposeProxy.Invoke(_snapshotReader);
		}

		#endregion
	}
}
