/*
 * Records the requested container and item, plus the ids of containers where Collect returned
 * without throwing. It never produces a text description: availability is always false and the
 * text is null.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.Collect
{
	internal class Report : TaskReport
	{
		private readonly List<Guid> succeededContainers;
		private string container;
		private string item;

		public Report()
		{
			this.succeededContainers = new List<Guid>();
		}

		public string Container
		{
			get { return container; }
			set { container = value; }
		}

		public string Item
		{
			get { return item; }
			set { item = value; }
		}

		public List<Guid> SucceededContainers
		{
			get { return succeededContainers; }
		}

		#region TaskReport

		public override bool IsDescriptionAvailable
		{
			get { return false; }
		}

		public override string GetDescription()
		{
			return null;
		}

		#endregion
	}
}
