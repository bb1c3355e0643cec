/*
 * Principal source kinds, where 0 (and so the default) is Undefined.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    enum PrincipalSourceType
    {
        Undefined = 0,
        WindowsActiveDirectory = 1
    }
}
