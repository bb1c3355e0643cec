using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.PersistentDictionary;

namespace Ellavan.Common.Sit.Sessions.Session.Zero
{
	/// <summary>
	/// Lost from the decompiled tree, written from its callers (the extended container sessions):
	/// the zero (or database) session kept in a folder, its snapshots numbered through the index
	/// file of <see cref="PathSession{TKey}"/>.
	/// </summary>
	internal class PathZeroSession : PathSession<ZeroSessionSnapshotKey>, IZeroSession
	{
		public PathZeroSession(string path, IFileOperators fileOperators, ILockPolicy<string> lockPolicy,
			ICreationPolicy<string, IPersistentDictionary<ZeroSessionSnapshotKey, int>> persistentDictionaryCreationPolicy)
			: base(path, fileOperators, lockPolicy, persistentDictionaryCreationPolicy)
		{
		}
	}
}
