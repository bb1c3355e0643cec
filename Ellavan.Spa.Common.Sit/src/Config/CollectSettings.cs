/*
 * Serializable pair of time spans, Period and StartCollection, stored as given.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	[Serializable]
	internal class CollectSettings
	{
		private TimeSpan period;
		private TimeSpan startCollecting;

		public CollectSettings ( TimeSpan period, TimeSpan startCollecting )
		{
			this.period = period;
			this.startCollecting = startCollecting;
		}

		public TimeSpan Period => this.period;

		/// <summary>
		/// Returns the constructor's second argument, startCollecting.
		/// </summary>
		public TimeSpan StartCollection => this.startCollecting;
	}
}
