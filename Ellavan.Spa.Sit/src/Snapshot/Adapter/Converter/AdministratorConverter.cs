/*
 * Maps a collected principal to a site collection administrator that carries only the principal's
 * Id; no other field is copied.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
    using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

    internal class AdministratorConverter : IConverter<Principal, Administrator>
    {
        public Administrator Convert(Principal input)
        {
            return new(input.Id);
        }
    }
}
