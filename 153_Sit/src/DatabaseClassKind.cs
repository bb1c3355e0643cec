using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// Binds the shared class-kind handling to the DATABASE permission class.
/// </summary>
internal sealed class DatabaseClassKind : ClassKindBase
{
    protected override SecurableTarget ClassKind
    {
        get
        {
            return (SecurableTarget)PermissionClass.DATABASE;
        }
    }
}
