// Written from its callers (EnumsConverter casts SharePoint's link kind number to it; the sharing
// link adapters, indexer and Teams processor test its members): the kind of a sharing link, with
// SharePoint's numbers for the link kinds.
namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    public enum SharingLinkType
    {
        Uninitialized = 0,
        Direct = 1,
        OrganizationView = 2,
        OrganizationEdit = 3,
        AnonymousView = 4,
        AnonymousEdit = 5,
        Flexible = 6
    }
}
