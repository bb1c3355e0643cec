/*
 * Collects one change's membership nodes and the account and object membership ids found, which
 * stay Guid.Empty when none was found.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Common.NodeHelpers
{
	public class MembershipNodesContainer
	{
		public MembershipNodesContainer()
		{
			MembershipNodes = new List<IACNode>();
		}
	
		public Guid AccountSnid { get; set; }
		public Guid ObjectMembershipSnid { get; set; }
		public List<IACNode> MembershipNodes { get; set; }
	}
}
