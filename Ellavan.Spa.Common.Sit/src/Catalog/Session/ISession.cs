/*
 * A catalog of snapshot holders keyed by SnapshotKey, with a flag that marks it complete.
 */
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.Catalog.Session
{
	internal interface ISession : ICatalog<SnapshotKey, ISnapshotHolder>
	{
		bool IsComplete();

		void MarkAsComplete();
	}
}
