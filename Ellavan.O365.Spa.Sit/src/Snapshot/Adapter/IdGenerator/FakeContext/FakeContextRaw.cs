/*
 * Immutable pair of a context and the snapshot id it was given, as yielded by
 * ContextIdGenerator.Get for fake entries.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext
{
	public class FakeContextRaw<TContext>
	{
		private readonly TContext context;
		private readonly int snapshotId;

		public FakeContextRaw(TContext context, int snapshotId)
		{
			this.context = context;
			this.snapshotId = snapshotId;
		}

		public TContext Context => this.context;

		public int SnapshotId => this.snapshotId;

	}
}
