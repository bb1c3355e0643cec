/*
 * Lock states where Unknown is -1, so default(LockStatus) is NoLocked rather than Unknown.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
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
