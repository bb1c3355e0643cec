/*
 * Principal kinds, with Unknown as 0 and thus the default value.
 */
namespace Ellavan.SQLA.Sit.ObjectModel
{
    public enum WsPrincipalType
    {
        Unknown = 0,
        User = 1,
        Group = 2
    }
}
