/*
 * Loads the application roles of one database. CreateCommand asks Database for the principal named
 * by DbObject.Name, and CreateConsumer takes the matching consumer from Writer. ReadObject turns a
 * row into an ApplicationRole that is scoped to the database's MajorId and parented to it. Rows
 * whose PrincipalType is not "A" give null instead of a role.
 */
using System;
using System.Data;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.Snapshot.Common;
using ObjectModel = Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ApplicationRoleLoader : ObjectLoaderBase<ObjectModel.ApplicationRole>, DatabaseCollector, IDbLoadable
{
    // The column and path-part names, lost with the rest of the class; each is the plain text of
    // its name.
    private const string cs_DatabasePrincipalName = "Name";
    private const string cs_SecurityFolderName = "Security";
    private const string cs_DatabasePrincipalsFolderName = "Database Principals";
    private const string cs_ApplicationRolesSubfolderName = "Application Roles";

    public override SitObjectType ObjectKind => SitObjectType.ApplicationRole;

    protected override IDbCommand CreateCommand()
    {
        return Database.GetApplicationRole(DbObject.Name);
    }
    protected override IDisposableConsumer<ObjectModel.ApplicationRole> CreateConsumer()
    {
        return Writer.GetApplicationRoleConsumer();
    }
    protected override ObjectModel.ApplicationRole ReadObject(IDataReader reader)
    {
        // Only application-role rows, marked "A", are mapped; any other principal type returns
        // null before any other column is read.
        if (reader.GetValue<string>("PrincipalType") != "A")
            return null;

        ObjectModel.ApplicationRole applicationRole = new ObjectModel.ApplicationRole();

        applicationRole.MajorId = reader.GetValue<int>("id");
        // The id column becomes the role's own MajorId, while DbScope and ParentId both carry the
        // owning database's MajorId.
        applicationRole.DbScope = DbObject.MajorId;

        applicationRole.Name = reader.GetValue<string>(cs_DatabasePrincipalName);
        applicationRole.Owner = reader.GetValue<int?>("OwnerId");
        applicationRole.ParentId = new ObjectModel.ObjectId { Type = ObjectModel.ObjectType.Database, Id = DbObject.MajorId };
        applicationRole.Sid = reader.GetValue<byte[]>("Sid").Convert();
        applicationRole.IsFixedRole = reader.GetValue<bool>("IsFixedRole");

        // Read only when ServerVersion exceeds Version11. Otherwise the column is not touched and the
        // property keeps its default.
        if (ServerVersion > SqlServerVersions.Version11)
            applicationRole.AuthenticationType = SecurityLoader.ToDbPrincipalAuthType(reader.GetValue<int>("AuthenticationType"));

        // The path is the database name followed by Security, Database Principals, Application
        // Roles and the role name, in that order, so the role name must already be set above.
        applicationRole.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new string[] { cs_SecurityFolderName, cs_DatabasePrincipalsFolderName, cs_ApplicationRolesSubfolderName, applicationRole.Name });

        return applicationRole;
    }
}
