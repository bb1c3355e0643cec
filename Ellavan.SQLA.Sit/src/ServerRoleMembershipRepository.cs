/*
 * Reads server role memberships: each returned row becomes a RoleMembership holding an integer
 * role id and member id, and the writer's membership consumer receives them.
 */
using System.Data;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class ServerRoleMembershipRepository : CollectorBase<RoleMembership>, ServerCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.ServerRoleMembership;

	protected override IDbCommand CreateCommand()
	{
		return Database.CreateServerRoleMembersCommand();
	}

	protected override IDisposableConsumer<RoleMembership> CreateConsumer()
	{
		return Writer.GetMembershipsConsumer();
	}

	protected override RoleMembership ReadObject(IDataReader reader)
	{
		// Both columns are read as non-nullable int, so each row links exactly one role id to one
		// member id.
		return new RoleMembership
		{
			Role = SqlHelper.GetValue<int>(reader, FormatStrings.Get(1048353083)),
			Member = SqlHelper.GetValue<int>(reader, FormatStrings.Get(1048353043))
		};
	}
}
