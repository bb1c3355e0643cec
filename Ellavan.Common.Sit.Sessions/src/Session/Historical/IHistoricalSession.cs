/*
 * Historical session as a catalog of snapshot holders keyed by HistoricalSessionSnapshotKey, with
 * a completion flag.
 */
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;

namespace Ellavan.Common.Sit.Sessions.Session.Historical
{
	public interface IHistoricalSession: ICatalog<HistoricalSessionSnapshotKey, ISnapshotHolder>
	{
		bool IsComplete();
		void MarkAsComplete();
	}
}
