/*
 * Principal kinds 0–5, matching Snapshot.Entity.Enums.PrincipalType member for member.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums
{
    enum PrincipalType
    {
        Unknown = 0,
        AdUser = 1,
        AdGroup = 2,
        SpGroup = 3,
        External = 4,
        SpUser = 5
    }
}
