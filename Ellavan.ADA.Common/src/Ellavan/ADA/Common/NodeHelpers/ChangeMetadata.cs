/*
 * Carries per-change context into the converters, and the membership converter writes the two
 * membership ids back into it.
 */
using System;

namespace Ellavan.ADA.Common.NodeHelpers
{
	public class ChangeMetadata
	{
		public Guid AuditSystemGuid { get; set; }
		public Guid ManagedObjectGuid { get; set; }
		public String ManagedObjectDisplayName { get; set; }
		public Guid MembershipAccountId { get; set; }
		public Guid ObjectMembershipId { get; set; }
		public String AuditItemType { get; set; }
		public String AuditItemValue { get; set; }
		public DateTime Timestamp { get; set; }
	}
}
