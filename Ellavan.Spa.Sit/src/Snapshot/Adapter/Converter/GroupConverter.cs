/*
 * Maps a collected SharePoint group to a snapshot SPGroup holding only its Id and Name.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

    internal class GroupConverter : IConverter<SharePointGroup, SPGroup>
    {
        public SPGroup Convert(SharePointGroup group)
        {
            return new(group.Id, group.Name);
        }
    }
}
