/*
 * Lock states where Unknown is -1, so a zero or default value means NoLocked rather than Unknown.
 */
using System;
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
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
