/*
 * Copies a SharePoint user's id and name into an SPUser, with no id generation or lookup involved.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Common.Converter;
    using Snapshot.Entity.SiteCollection;
    using SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;

    internal class SharePointUserConverter : IConverter<SharePointUser, SPUser>
    {
        public SPUser Convert(SharePointUser source)
        {
            return new SPUser(source.Id, source.Name);
        }
    }
}
