/*
 * A mutable pair of a name and a permission string, exposed to ISQLRole through read-only
 * properties and filled in afterwards through the two setters.
 */
using EllaVan.SQLReportViewer;

internal sealed class SqlRole : ISQLRole
{
    private string name;

    private string permissions;

    public string Name
    {
        get { return this.name; }
    }

    public void SetName(string name)
    {
        this.name = name;
    }

    public string Permissions
    {
        get { return this.permissions; }
    }

    public void SetPermissions(string permissions)
    {
        this.permissions = permissions;
    }
}
