/*
 * Treats two FeedConsumers as equal when the supplied SourceSet comparer says their SourceSets are
 * equal, ignoring consumer data; hashing uses that same comparer, so equal consumers hash alike.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.DcLib.Ixdevo
{
	public class FeedConsumerEqualityComparer: IEqualityComparer<FeedConsumer>
	{
		private readonly IEqualityComparer<SourceSet> _ssComp;

		public FeedConsumerEqualityComparer(IEqualityComparer<SourceSet> sscomp)
		{
			_ssComp = sscomp;
		}

		#region IEqualityComparer<FeedConsumer> Members

		public bool Equals(FeedConsumer x, FeedConsumer y)
		{
			return _ssComp.Equals(x.SourceSet, y.SourceSet);
		}

		public int GetHashCode(FeedConsumer obj)
		{
			return _ssComp.GetHashCode(obj.SourceSet);
		}

		#endregion
	}
}
