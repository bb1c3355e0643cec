/*
 * Principal kinds numbered 0–5; Unknown is the default zero value.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Enums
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
