/*
 * Consumer that forwards each received instance to a StatisticsSender, with one Send call per
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Consumer;

namespace Ellavan.Spa.Common.Core.UsageStatistics
{
	public class StatisticsConsumer<T> : IConsumer<T>
	{
		public StatisticsConsumer(StatisticsSender<T> statisticsSender)
		{
			this.statisticsSender = Throw.IfNullElseReturn(statisticsSender, "Statistics sender should not be null");
		}

		public void Put(T instance)
		{
			this.statisticsSender.Send(instance);
		}

		public void Put(IEnumerable<T> instances)
		{
			// ToList takes a snapshot so the incoming sequence is enumerated only once before
			// sending.
			foreach (var instance in instances.ToList())
			{
				Put(instance);
			}
		}

		private readonly StatisticsSender<T> statisticsSender;
	}
}
