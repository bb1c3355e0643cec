/*
 * Object kinds 3 to 7, the same values as Snapshot.Entity.Enums.ObjectType.
 */
namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums
{
    enum ObjectType
    {
        Web = 3,
        List = 4,
        ListItem = 5,
        ListItemFile = 6,
        ListItemFolder = 7,
    }
}
