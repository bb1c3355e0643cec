/*
 * Pairs a fixed SourceSet with consumer data exchanged only through Clone: UpdateData stores a
 * clone of its argument, or fresh ConsumerData on null, and Data returns a clone.
 */
using Ellavan.Common.DcLib.Utils;

namespace Ellavan.Common.DcLib.Ixdevo
{
	public class FeedConsumer
	{
		private readonly SourceSet _srcSet;
		private ConsumerData _data = new ConsumerData();

		public FeedConsumer(SourceSet ss)
		{
			_srcSet = ss;
		}

		public SourceSet SourceSet
		{
			get { return _srcSet; }
		}
		public ConsumerData Data
		{
			get { return (ConsumerData)_data.Clone(); }
		}

		public void UpdateData(ConsumerData cd)
		{
			if(cd == null)
			{
				_data = new ConsumerData();
				return;
			}
			_data = (ConsumerData)cd.Clone();
		}
	}
}
