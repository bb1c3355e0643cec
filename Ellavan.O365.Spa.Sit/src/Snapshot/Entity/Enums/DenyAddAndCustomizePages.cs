/*
 * Tri-state setting where Unknown is 0, so an unassigned field reads as Unknown.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    public enum DenyAddAndCustomizePages
    {
        Unknown = 0,
        Disabled = 1,
        Enabled = 2
    }
}
