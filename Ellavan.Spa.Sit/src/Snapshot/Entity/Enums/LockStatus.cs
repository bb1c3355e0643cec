/*
 * Lock states; Unknown is -1, and the others count up from NotLocked = 0 to 3.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Enums
{
    enum LockStatus
    {
        Unknown = -1,           // indicates valuee not collected
        NotLocked = 0,
        AddingContentPrevented,
        ReadOnly,
        NoAccess
    }
}
