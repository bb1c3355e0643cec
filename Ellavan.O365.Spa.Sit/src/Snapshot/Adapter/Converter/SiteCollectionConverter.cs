/*
 * Maps a collected site into a snapshot SiteCollection record. It gives the record a fresh
 * snapshot id and stamps it with the tenant id fixed at construction. Enum-valued settings pass
 * through EnumsConverter, and the other fields are copied as they are.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class SiteCollectionConverter : IConverter<Collect.ObjectModel.Site, Snapshot.Entity.Common.SiteCollection>
    {
        /// <summary>
        /// Every SiteCollection this instance produces gets this same value, whatever the input
        /// site.
        /// </summary>
        private readonly int _onPremiseTenantId;
        private readonly IIdGenerator _idGenerator;

        public SiteCollectionConverter(IIdGenerator idGenerator, int onPremiseTenantId)
        {
            _idGenerator = Throw.IfNullElseReturn(idGenerator, nameof(idGenerator));
            _onPremiseTenantId = onPremiseTenantId;
        }

        public SiteCollection Convert(Site siteCollection)
        {
            // GenerateId takes no key here, so each call asks for a new id. Converting the same
            // site twice therefore gives two records whose snapshot ids come from two separate
            // calls, while the source Id is carried as its own field.
            var id = _idGenerator.GenerateId();
            return new SiteCollection(
                id,
                siteCollection.Url,
                siteCollection.Name,
                siteCollection.Id,
                _onPremiseTenantId,
                siteCollection.RestrictLimitedAccessPermissions,
                EnumsConverter.Convert(siteCollection.LockStatus),
                EnumsConverter.Convert(siteCollection.SiteType),
                EnumsConverter.Convert(siteCollection.SharingCapability),
                EnumsConverter.Convert(siteCollection.DenyAddAndCustomizePages),
                EnumsConverter.Convert(siteCollection.SharingDomainRestrictionMode),
                siteCollection.TeamName,
                siteCollection.TeamId,
                siteCollection.DefaultChannel);
        }
    }
}
