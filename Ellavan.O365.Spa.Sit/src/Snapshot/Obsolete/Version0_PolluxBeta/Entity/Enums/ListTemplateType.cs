// Written from its callers (the snapshot version converters cast one version's value to the next):
// a list's template, with the numbers of the on-premises contract's ListTemplateType
// (Ellavan.SharePoint.Audit.Services.Interfaces) that this snapshot format shares.
namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
{
    enum ListTemplateType
    {
        InvalidType = -1,
        NoListTemplate = 0,
        GenericList = 100,
        DocumentLibrary = 101
    }
}
