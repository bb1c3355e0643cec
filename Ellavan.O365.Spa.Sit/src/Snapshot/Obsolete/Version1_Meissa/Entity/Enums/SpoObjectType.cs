/*
 * Object kinds numbered 3 to 7, so a zero or default value matches no member.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums
{
    enum SpoObjectType
    {
        Site = 3,
        List = 4,
        ListItem = 5,
        ListItemFile = 6,
        ListItemFolder = 7
    }
}
