/*
 * Turns server-principal rows from the server-roles command into ServerRole objects, which go to
 * the writer's server-roles consumer. Each role gets a path under ServerRoles and is parented to
 * the server object with id 0. Columns that only newer servers supply are read only when
 * ServerVersion allows it.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Common.Helpers;
using System;
using System.Data;

internal class ServerRoleReader : CollectorBase<ServerRole>, ServerCollector, IDbLoadable
{
    public override SitObjectType ObjectKind
    {
        get
        {
            return SitObjectType.ServerRole;
        }
    }

    protected override IDbCommand CreateCommand()
    {
        return this.Database.CreateServerRolesCommand();
    }

    protected override IDisposableConsumer<ServerRole> CreateConsumer()
    {
        return this.Writer.GetServerRolesConsumer();
    }

    protected override ServerRole ReadObject(IDataReader reader)
    {
        // Rows of any other principal type, including a null type, produce null instead of an
        // object.
        if (SqlHelper.GetValue<string>(reader, "principal_type") != "SERVER_ROLE")
            return null;

        var result = new ServerRole();

        result.MajorId = SqlHelper.GetValue<int>(reader, "principal_id");
        result.Name = SqlHelper.GetValue<string>(reader, "name");
        result.Path = SecurityLoader.JoinParts(new string[] { ".", "ServerRoles", result.Name });
        result.ParentId = new ObjectId { Id = 0, Type = ObjectType.Server };
        result.Sid = SqlHelper.Convert(SqlHelper.GetValue<byte[]>(reader, "sid"));
        result.IsDisabled = SqlHelper.GetValue<bool>(reader, "is_disabled");
        // Servers older than 11.0 skip the owner and fixed-role columns. A server at 10.50, for
        // example, gets a null Owner and IsFixedRole set to true.
        if (SqlServerVersions.Version11 <= this.ServerVersion)
        {
            result.Owner = SqlHelper.GetValue<int?>(reader, "owning_principal_id");
            result.IsFixedRole = SqlHelper.GetValue<bool>(reader, "is_fixed_role");
        }
        else
        {
            result.Owner = null;
            result.IsFixedRole = true;
        }

        return result;
    }
}
