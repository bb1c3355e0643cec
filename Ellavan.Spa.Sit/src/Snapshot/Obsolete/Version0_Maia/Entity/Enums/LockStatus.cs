/*
 * Mirrors LockStatus in Snapshot.Entity.Enums: Unknown is -1 and NotLocked is 0.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums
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
