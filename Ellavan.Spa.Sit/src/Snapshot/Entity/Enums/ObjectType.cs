/*
 * Object kinds with explicit values 3 through 7; the default value 0 has no name.
 */
namespace Ellavan.Spa.Sit.Snapshot.Entity.Enums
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
