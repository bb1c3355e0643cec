/*
 * Permission class for server-level securables; it passes its name and its granted and denied
 * lists to ClassKindBase and reports SERVER as its kind.
 */
using ObjectModel = Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ServerPermissionClass : ClassKindBase
{
    public ServerPermissionClass(string name, string[] granted, string[] denied) : base(name, granted, denied) { }

    protected override SecurableTarget ClassKind
    {
        get { return ObjectModel.PermissionClass.SERVER; }
    }
}
