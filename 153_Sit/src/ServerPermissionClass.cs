using ObjectModel = Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// Supplies PermissionClass.SERVER as this kind's permission class.
/// </summary>
internal sealed class ServerPermissionClass : ClassKindBase
{
    protected override SecurableTarget PermissionClass
    {
        get { return ObjectModel.PermissionClass.SERVER; }
    }
}
