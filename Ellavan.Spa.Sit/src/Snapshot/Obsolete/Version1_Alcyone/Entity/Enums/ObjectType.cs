/*
 * Securable object kinds, numbered explicitly from 3 (Web) to 7 (ListItemFolder), so 0 matches no
 * member.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    internal enum ObjectType
    {
        Web = 3,

        List = 4,

        ListItem = 5,

        ListItemFile = 6,

        ListItemFolder = 7
    }
}
