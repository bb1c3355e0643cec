/*
 * Turns long-keyed fake context pairs into SpoGroup records and writes them to the groups consumer
 * obtained from the site collection writer. The single and batch Put overloads build groups the
 * same way and differ only in how many pairs pass through one fetched consumer.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext
{
	internal class FakeSharePointGroupsConsumer : IConsumer<FakeContextRaw<long>>
	{
		private readonly ISiteCollectionWriter siteCollectionWriter;

		public FakeSharePointGroupsConsumer(ISiteCollectionWriter siteCollectionWriter)
		{
			this.siteCollectionWriter = Throw.IfNullElseReturn(siteCollectionWriter, nameof(siteCollectionWriter));
		}

		public void Put(FakeContextRaw<long> contextIdPair)
		{
			var groupConsumer = this.siteCollectionWriter.GetSpoGroupsConsumer();
			groupConsumer.Put(FakeSpoGroup(contextIdPair));
		}

		/// <summary>
		/// The consumer is fetched once for the whole batch, so an empty sequence writes no groups.
		/// </summary>
		public void Put(IEnumerable<FakeContextRaw<long>> contextIds)
		{
			var groupsConsumer = this.siteCollectionWriter.GetSpoGroupsConsumer();
			foreach (var contextId in contextIds)
			{
				groupsConsumer.Put(FakeSpoGroup(contextId));
			}
		}

		private SpoGroup FakeSpoGroup(FakeContextRaw<long> pair)
		{
			var id = pair.SnapshotId;
			// The group takes the snapshot id as its id and the numeric context as its name text,
			// so context 42 gives the name "42", with the flag set to true.
			var value = new SpoGroup(id, pair.Context.ToString(), true);
			return value;
		}
	}
}
