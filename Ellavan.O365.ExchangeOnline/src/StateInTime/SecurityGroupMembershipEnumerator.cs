/*
 * Enumerates a membership snapshot's groups as database data. Each call to Reset, including the
 * one in the constructor, runs every security group through GroupMembershipBuilder and restarts
 * over the built groups. Current calls the processor's CreateData on a new SecurityGroup wrapper
 * at every read, so reading it twice builds the data twice.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.O365.MailboxPermissions.Snapshot;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
	class SecurityGroupMembershipEnumerator : IEnumerator<ICollection<HierarchicalData>>
	{
		readonly MembershipSnapshot _membershipSnapshot;
		readonly ISnapshotToDbProcessor _processor;
		IEnumerator<Group> _enumerator;

		public SecurityGroupMembershipEnumerator(ISnapshotToDbProcessor processor, MembershipSnapshot membershipSnapshot)
		{
			this._membershipSnapshot = membershipSnapshot;
			this._processor = processor;

			this.Reset();
		}

		private void Prepare()
		{
			GroupMembershipBuilder builder = new GroupMembershipBuilder();

			foreach (SecurityGroup securityGroup in this._membershipSnapshot)
			{
				builder.Process(securityGroup.Info);
			}

			this._enumerator = builder.GetGroups().GetEnumerator();
		}

		public void Dispose() => this._enumerator.Dispose();

		public bool MoveNext() => this._enumerator.MoveNext();

		public void Reset() => this.Prepare();

		public ICollection<HierarchicalData> Current =>
			this._enumerator.Current != null
			? this._processor.CreateData(new SecurityGroup(this._enumerator.Current))
			: null;

		object IEnumerator.Current => this.Current;
	}
}
