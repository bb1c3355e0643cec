/*
 * Lock states with explicit values; Unknown is -1, so 0 means NotLocked rather than unknown.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum LockStatus
    {
        Unknown = -1,

        NotLocked = 0,

        AddingContentPrevented = 1,

        ReadOnly = 2,

        NoAccess = 3
    }
}
