/*
 * Builds audit nodes for activity records and adds a URL attribute when the record is this
 * namespace's ActivityRecord with a Url set.
 */
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Membership;
using Ellavan.Spa.Common.Core.AuditArchive.Models;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
	public class RecordNodeBuilder : ActivityRecordNodeBuilder
	{
		public RecordNodeBuilder()
		{
		}

		public RecordNodeBuilder(Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<IACNode> nodeFactory) : base(nodeFactory)
		{
		}

		protected override IACNode GetActivityRecordNode(IReadOnlyActivityRecord source)
		{
			// The base node is disposed when the using block ends, so a shallow copy is returned
			// instead. A null base node yields null.
			using (IACNode iACNode = base.GetActivityRecordNode(source))
			{
				if (iACNode == null)
				{
					return null;
				}
				ActivityRecord activityRecord = source as ActivityRecord;
				if (activityRecord != null && activityRecord.Url != null)
				{
					iACNode.SetAttribute(global::e.ek(662712736), activityRecord.Url);
				}
				return iACNode.ShallowCopy();
			}
		}
	}
}
