/*
 * Lock states where Unknown is -1, so a zero or default value means NoLocked.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums
{
    enum LockStatus
    {
        Unknown = -1,
        NoLocked = 0,
        AddContentPrevented = 1,
        ReadOnly = 2,
        NoAccess = 3
    }
}
