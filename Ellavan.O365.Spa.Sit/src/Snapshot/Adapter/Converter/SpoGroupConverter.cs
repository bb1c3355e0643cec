/*
 * Turns a collected group into a snapshot SpoGroup whose id comes from a generator keyed by the
 * group's source Id; only the title is kept from the input.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class SpoGroupConverter : IConverter<SharePointGroup, SpoGroup>
    {
        private readonly IContextIdGenerator<long> _spoGroupIdGenerator;

        public SpoGroupConverter(IContextIdGenerator<long> spoGroupIdGenerator)
        {
            _spoGroupIdGenerator = Throw.IfNullElseReturn(spoGroupIdGenerator, nameof(spoGroupIdGenerator));
        }

        public SpoGroup Convert(SharePointGroup spoGroup)
        {
            var spoGroupId = _spoGroupIdGenerator.GenerateId(spoGroup.Id);
            // The third argument is false for every group this converter builds; nothing in the
            // input sets it.
            return new SpoGroup(spoGroupId, spoGroup.Title, false);
        }
    }
}
