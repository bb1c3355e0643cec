/*
 * Collects the ids of containers removed by session cleanup. A description is offered only when at
 * least one id was recorded. It consists of a heading followed by one "Container <guid>" line per
 * removed container, in the order the ids were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.CleanSessions
{
	internal class Report : TaskReport
	{
		private readonly List<Guid> deletedContainers;

		public Report()
		{
			deletedContainers = new List<Guid>();
		}

		public List<Guid> DeletedContainers
		{
			get { return deletedContainers; }
		}

		#region TaskReport

		public override bool IsDescriptionAvailable
		{
			get { return (DeletedContainers.Count > 0); }
		}

		public override string GetDescription()
		{
			var report = new StringBuilder("Removed containers (Containers collection, Collector sessions):");
			report.AppendLine().AppendLines(
				from guid in DeletedContainers
				select "Container " + guid.ToString()
			);

			return report.ToString();
		}

		#endregion
	}
}
