/*
 * Loads the database roles of one database. It queries with the database name and maps each row to
 * a Role, which goes to Writer's role consumer. ReadObject also keeps only rows of one principal
 * type. It reads the authentication type only on servers newer than Version11.
 */
using System.Data;

using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

using SitRole = Ellavan.SQLA.Sit.ObjectModel.Role;

internal class RoleStore : ObjectLoaderBase<SitRole>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.DatabaseRole;

    protected override IDbCommand CreateCommand()
    {
        return Database.CreateRolesCommand(DbObject.Name);
    }

    protected override IDisposableConsumer<SitRole> CreateConsumer()
    {
        return Writer.GetRoleConsumer();
    }

    protected override SitRole ReadObject(IDataReader reader)
    {
        // Any row whose type column does not equal the expected value gives null, so only that
        // kind of principal becomes a role.
        if (SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048352497)) != FormatStrings.Get(1048351974))
        {
            return null;
        }

        var result = new SitRole();
        result.MajorId = SqlHelper.GetValue<int>(reader, FormatStrings.Get(1048352482));
        // DbScope and ParentId both use DbObject.MajorId, which keeps the role tied to the
        // database being loaded.
        result.DbScope = DbObject.MajorId;
        result.Name = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048352479));
        // Read as nullable, so a row with no owner leaves Owner null instead of failing.
        result.Owner = SqlHelper.GetValue<int?>(reader, FormatStrings.Get(1048352448));
        result.ParentId = new ObjectId { Id = DbObject.MajorId, Type = ObjectType.Database };
        // The raw SID bytes go through SqlHelper.Convert before they are stored.
        result.Sid = SqlHelper.Convert(SqlHelper.GetValue<byte[]>(reader, FormatStrings.Get(1048352442)));
        result.IsFixedRole = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048352428));

        // The authentication column is read only when ServerVersion is above Version11. On
        // Version11 or older it is not read and the value stays null.
        if (ServerVersion > SqlServerVersions.Version11)
        {
            result.AuthenticationType = SecurityLoader.ToDbPrincipalAuthType(SqlHelper.GetValue<int>(reader, FormatStrings.Get(1048352408)));
        }
        else
        {
            result.AuthenticationType = null;
        }

        // The path is the database name, then three fixed segments, then the role name.
        result.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new[]
                                       {
                                           FormatStrings.Get(1048352370), FormatStrings.Get(1048352355), FormatStrings.Get(1048353100),
                                           result.Name
                                       });

        return result;
    }
}
