/*
 * Object kinds numbered from 3. A zero value matches no member, and FakeObject is -1.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    enum SpoObjectType
    {
        Site = 3,
        List = 4,
        ListItem = 5,
        ListItemFile = 6,
        ListItemFolder = 7,

        FakeObject = -1
    }
}
