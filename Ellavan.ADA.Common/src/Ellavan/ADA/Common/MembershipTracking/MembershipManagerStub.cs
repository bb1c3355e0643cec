/*
 * Do-nothing IMembershipManager returned by the factory when membership collection is off or a
 * legacy database is missing, so callers need no null checks.
 */
using Ellavan.ADA.AuditDataModel;
using MembershipTracker.Interfaces.Data;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Compression;
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public class MembershipManagerStub : IMembershipManager
	{
		public bool IsMemberOf(string user, string groupName)
		{
			return false;
		}

		public IList<ServiceRecord> RefreshMembership(IEnumerable<IChange> changes, string domainName)
		{
			// A new empty list on each call, never null.
			return new List<ServiceRecord>();
		}
		
		public void FillChangesMembership(IEnumerable<IChange> changes) { }
		
		public void ClearMembershipHistory() { }

		public IUserMembership GetMembership(Guid membershipId)
		{
			return null;
		}

		public IUserMembership GetMembership(string who)
		{
			return null;
		}

		public void Dispose() { }
	}
}
