/*
 * Tri-state setting where 0 is Unknown, which is also the default value.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums
{
    public enum DenyAddAndCustomizePages
    {
        Unknown = 0,

        Disabled = 1,

        Enabled = 2
    }
}
