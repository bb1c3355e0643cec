/*
 * Binds ClassKindBase to the database permission class and passes the name, granted and denied
 * lists straight through.
 */
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class DatabaseClassKind : ClassKindBase
{
    public DatabaseClassKind(string name, string[] granted, string[] denied) : base(name, granted, denied) { }

    protected override SecurableTarget ClassKind
    {
        get
        {
            return (SecurableTarget)PermissionClass.DATABASE;
        }
    }
}
