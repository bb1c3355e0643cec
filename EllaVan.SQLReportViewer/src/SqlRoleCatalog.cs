/*
 * Builds a fixed list of two roles in the constructor. The root role's permission string joins 25
 * looked-up strings, and the child role has one looked-up permission string. GetRoles returns the
 * list object itself, so callers that modify it modify the catalog.
 */
using System.Collections.Generic;
using System.Text;
using EllaVan.SQLReportViewer;

internal sealed class SqlRoleCatalog
{
    private static readonly int[] RootPermissionIds =
    {
        -310031851, -310031783, -310031698, -310031617, -310031675,
        -310032115, -310032042, -310031971, -310031898, -310032339,
        -310032288, -310032200, -310032244, -310032163, -310030558,
        -310030478, -310030523, -310030463, -310030379, -310030817,
        -310030747, -310030663, -310030704, -310030610, -310031045
    };

    private List<ISQLRole> SqlRoles;

    public SqlRoleCatalog()
    {
        this.SqlRoles = new List<ISQLRole>();

        SqlRoles.Add(GetRootRole());
        SqlRoles.Add(GetChildRole());

    }

    private ISQLRole GetRootRole()
    {
        var rootRole = new SqlRole();

        rootRole.SetName(StringDecoder.LookupString(-310031809));

        var permissions = new StringBuilder();

        // Pieces are joined in array order with no separator, so reordering RootPermissionIds
        // changes the resulting string.
        foreach (int permissionId in RootPermissionIds)
            permissions.Append(StringDecoder.LookupString(permissionId));

        rootRole.SetPermissions(permissions.ToString());

        return rootRole;
    }

    private ISQLRole GetChildRole()
    {
        var childRole = new SqlRole();

        childRole.SetName(StringDecoder.LookupString(-310031088));
        childRole.SetPermissions(StringDecoder.LookupString(-310030988));

        return childRole;
    }

    public List<ISQLRole> GetRoles()
    {
        return this.SqlRoles;
    }
}
