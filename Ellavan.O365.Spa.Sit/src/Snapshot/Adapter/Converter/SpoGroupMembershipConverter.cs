/*
 * Turns a pairing of principal and group into a snapshot membership row holding two generated ids,
 * one from the group generator and one from the principal generator.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class SpoGroupMembershipConverter : IConverter<SpoGroupMembership, Snapshot.Entity.SiteCollection.SpoGroupMembership>
    {
        private readonly IContextIdGenerator<long> _spoGroupIdGenerator;
        private readonly IContextIdGenerator<long> _spoPrincipalIdGenerator;

        public SpoGroupMembershipConverter(
            IContextIdGenerator<long> spoGroupIdGenerator,
            IContextIdGenerator<long> spoPrincipalIdGenerator)
        {
            _spoGroupIdGenerator = Throw.IfNullElseReturn(spoGroupIdGenerator, nameof(spoGroupIdGenerator));
            _spoPrincipalIdGenerator = Throw.IfNullElseReturn(spoPrincipalIdGenerator, nameof(spoPrincipalIdGenerator));
        }

        public Snapshot.Entity.SiteCollection.SpoGroupMembership Convert(SpoGroupMembership spoGroupMembership)
        {
            // The group key is Group.Id and the member key is Member.Id. The row holds only these
            // generated ids, so it lines up with group and principal records only if those records
            // got their ids from the same generators for the same source ids.
            var spoGroupId = _spoGroupIdGenerator.GenerateId(spoGroupMembership.Group.Id);
            var userId = _spoPrincipalIdGenerator.GenerateId(spoGroupMembership.Member.Id);
            return new Snapshot.Entity.SiteCollection.SpoGroupMembership(spoGroupId, userId);
        }
    }
}
