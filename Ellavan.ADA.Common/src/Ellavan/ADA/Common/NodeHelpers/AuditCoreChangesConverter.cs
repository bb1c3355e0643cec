/*
 * Runs a membership converter and then a change converter on the same change and returns their
 * nodes in that order, membership nodes first.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.NodeHelpers
{ 
	public class AuditCoreChangesConverter : IChangeToNodeConverter
	{
		private IChangeToNodeConverter _changesConverter;
		private IMembershipToNodeConverter _membershipConverter;

		public AuditCoreChangesConverter(
			IChangeToNodeConverter changesConverter, 
			IMembershipToNodeConverter membershipConverter)
		{
			_changesConverter = changesConverter;
			_membershipConverter = membershipConverter;
		}
		
		public IEnumerable<IACNode> Convert(IChange change, ChangeMetadata metadata)
		{
			var converterResults = new List<IACNode>();
			// The order is needed because the membership converter writes MembershipAccountId and
			// ObjectMembershipId into metadata, and the change converter then reads
			// ObjectMembershipId.
			converterResults.AddRange(_membershipConverter.Convert(change, metadata));
			converterResults.AddRange(_changesConverter.Convert(change, metadata));
			
			return converterResults;
		}

		public void Dispose()
		{
			if (_membershipConverter != null)
				_membershipConverter.Dispose();
		}
	}
}
