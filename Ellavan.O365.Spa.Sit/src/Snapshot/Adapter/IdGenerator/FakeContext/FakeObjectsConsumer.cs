/*
 * Turns string-keyed fake context pairs into placeholder SpoObject records of type FakeObject and
 * writes them to the object consumer obtained from the site collection writer. Each Put fetches
 * that consumer again, and the batch overload fetches it once for all of its items.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator.FakeContext
{
	internal class FakeObjectsConsumer : IConsumer<FakeContextRaw<string>>
	{
		private readonly ISiteCollectionWriter siteCollectionWriter;

		public FakeObjectsConsumer(ISiteCollectionWriter siteCollectionWriter)
		{
			this.siteCollectionWriter = Throw.IfNullElseReturn(siteCollectionWriter, nameof(siteCollectionWriter));
		}

		public void Put(FakeContextRaw<string> contextIdPair)
		{
			var objectConsumer = this.siteCollectionWriter.GetSpoObjectConsumer();
			objectConsumer.Put(FakeSpoObject(contextIdPair));
		}

		/// <summary>
		/// An empty sequence still fetches the consumer but writes nothing.
		/// </summary>
		public void Put(IEnumerable<FakeContextRaw<string>> contextIds)
		{
			var objectConsumer = this.siteCollectionWriter.GetSpoObjectConsumer();
			foreach (var contextId in contextIds)
			{
				objectConsumer.Put(FakeSpoObject(contextId));
			}
		}

		private SpoObject FakeSpoObject(FakeContextRaw<string> pair)
		{
			// The snapshot id becomes the object's id and the context string is passed fifth, next
			// to the FakeObject type and a true flag.
			return new SpoObject(pair.SnapshotId,
				string.Empty,
				string.Empty,
				-2,
				pair.Context,
				Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType.FakeObject, 
				true);
		}
	}
}
