/*
 * A historical session that records completion inside its own catalog index. It stores the value
 * -1 under the sentinel FakeKey. Reads and writes of that flag reload the persistent dictionary
 * under the lock for the catalog index path. Key enumeration filters the sentinel out, so callers
 * see only real snapshot keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;

namespace Ellavan.Common.Sit.Sessions.Session.Historical
{
	/// <summary>
	/// Историческая сессия.
	/// </summary>
	internal class PathHistoricalSession : PathSession<HistoricalSessionSnapshotKey>, IHistoricalSession, ICatalog<HistoricalSessionSnapshotKey, ISnapshotHolder>
	{
		/// <summary>
		/// The value stored under FakeKey to mean complete; any other stored value counts as
		/// incomplete.
		/// </summary>
		private static int isCompleteMarker = -1;

		public PathHistoricalSession(string path, IO.IFileOperators fileOperators, ILockPolicy<string> lockPolicy, CreationPolicy.ICreationPolicy<string, PersistentDictionary.IPersistentDictionary<HistoricalSessionSnapshotKey, int>> persistentDictionaryCreationPolicy)
			: base(path, fileOperators, lockPolicy, persistentDictionaryCreationPolicy)
		{
		}

		public bool IsComplete()
		{
			// The index is reloaded under the lock so that a mark written through another holder
			// of the same index file is seen.
			using (new AutoLock<string>(lockPolicy, catalogIndexPath))
			{
				/// <exception cref="IOException"/>
				persistentDictionary.Load();
				int isComplete;
				/// <exception cref="IOException"/>
				/// <exception cref="ObjectDisposedException"/>
				return TryGetValue(HistoricalSessionSnapshotKey.FakeKey, out isComplete) && isComplete == isCompleteMarker;
			}
		}

		public void MarkAsComplete()
		{
			using (new AutoLock<string>(lockPolicy, catalogIndexPath))
			{
				/// <exception cref="IOException"/>
				persistentDictionary.Load();
				int isComplete;
				// The check and the add run under one lock, so another holder of the same lock
				// cannot interleave between them. A session that is already marked is not written
				// again.
				if (!TryGetValue(HistoricalSessionSnapshotKey.FakeKey, out isComplete) || isComplete != isCompleteMarker)
					AddIndex(HistoricalSessionSnapshotKey.FakeKey, isCompleteMarker);
			}
		}

		/// <exception cref="ObjectDisposedException">The files sessions indexes have been disposed.</exception>
		/// <exception cref="InvalidDataException"/>
		/// <exception cref="XmlException"/>
		/// <exception cref="IOException"/>
		protected override IEnumerable<HistoricalSessionSnapshotKey> GetKeys()
		{
			// Removes the sentinel so the completion marker never appears as a snapshot.
			return base.GetKeys().Where(key => !key.Equals(HistoricalSessionSnapshotKey.FakeKey));
		}
	}
}
