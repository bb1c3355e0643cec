/*
 * Tri-state setting where 0 is Unknown, which is also the default value.
 */
using System;
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
{
    public enum DenyAddAndCustomizePages
    {
        Unknown = 0,

        Disabled = 1,

        Enabled = 2
    }
}
