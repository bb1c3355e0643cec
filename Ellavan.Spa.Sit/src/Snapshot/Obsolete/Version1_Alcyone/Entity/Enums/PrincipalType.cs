/*
 * Principal kinds, implicitly numbered from Unknown 0 to SpUser 5.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum PrincipalType
    {
        Unknown,

        AdUser,

        AdGroup,

        SpGroup,

        External,

        SpUser
    }
}
