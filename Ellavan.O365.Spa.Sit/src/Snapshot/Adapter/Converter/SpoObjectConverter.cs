/*
 * Turns a collected site content object into a snapshot SpoObject. Both its own id and its
 * parent's id come from the same string-keyed generator, so parent links point at snapshot ids
 * rather than source ids.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class SpoObjectConverter : IConverter<SiteContentObject, SpoObject>
    {
        /// <summary>
        /// Compared against each generated object id to spot the site object itself.
        /// </summary>
        private readonly int _spoSiteId;
        private readonly IContextIdGenerator<string> _spoObjectIdGenerator;

        public SpoObjectConverter(int spoSiteId, IContextIdGenerator<string> spoObjectIdGenerator)
        {
            _spoSiteId = spoSiteId;
            _spoObjectIdGenerator = Throw.IfNullElseReturn(spoObjectIdGenerator, nameof(spoObjectIdGenerator));
        }

        public SpoObject Convert(SiteContentObject siteContentObject)
        {
            var id = _spoObjectIdGenerator.GenerateId(siteContentObject.Id);

            // Example: with _spoSiteId 7, an object whose generated id is 7 gets parent -1, and
            // its ParentId is never passed to the generator. Any other object gets the generated
            // id of its ParentId.
            var parentId = id == _spoSiteId // SPSite has self as a parent, it's wrong, parent should be null
                ? -1
                : _spoObjectIdGenerator.GenerateId(siteContentObject.ParentId);

            return new SpoObject(
                id,
                siteContentObject.Url,
                siteContentObject.Name,
                parentId,
                siteContentObject.Id,
                EnumsConverter.Convert(siteContentObject),
                siteContentObject.HasUniqueRoleAssignments);
        }
    }
}
