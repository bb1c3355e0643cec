/*
 * Tri-state setting where 0 is Unknown, so an unassigned field reads as Unknown.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums
{
    public enum DenyAddAndCustomizePages
    {
        Unknown = 0,
        Disabled = 1,
        Enabled = 2
    }
}
