using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;

namespace Ellavan.Common.Sit.Sessions.Session.Zero
{
	/// <summary>
	/// Lost from the decompiled tree, written from its implementers and callers: the snapshots of
	/// the zero (and database) session of a container, keyed by item and collect time.
	/// </summary>
	public interface IZeroSession : ICatalog<ZeroSessionSnapshotKey, ISnapshotHolder>
	{
	}
}
