/*
 * Runs one collection pass: Collect enumerates everything the provider returns and hands each item
 * to the optional processor, so all per-item work happens in that processor.
 */
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.Snapshot.SnapshotCollector
{
	public class AzureAdDumper<T> : IAzureAdDumper where T : IGraphObject
	{
		private readonly IAuditDataProvider<T> _Collector;
		private readonly IProcessor<T> _Processor;
		private readonly string _Name;

		public AzureAdDumper(IAuditDataProvider<T> collector, IProcessor<T> processor = null, string name = null)
		{
			_Collector = collector;
			_Processor = processor;
			_Name = name;
		}

		public void Collect()
		{
			foreach (T item in _Collector.CollectAuditData())
			{
				// Without a processor, items are still fetched, but nothing is done with them; the
				// processor's result is not used.
				_Processor?.Process(item);
			}
		}

		public string Name
		{
			get
			{
				return _Name;
			}
		}
	}
}
