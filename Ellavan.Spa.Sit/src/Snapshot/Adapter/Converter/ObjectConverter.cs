/*
 * Turns a collected site content object into an SPObject row. The object's Guid and its parent's
 * Guid are replaced by generated integer ids, while the raw Guid is still kept on the result.
 */
namespace Ellavan.Spa.Sit.Snapshot.Adapter.Converter
{
    using System;

    using Common.Converter;
    using Common.IdGenerator;
    using Entity;
    using Snapshot.Entity.Enums;
    using Snapshot.Entity.SiteCollection;
    using SharePoint.Audit.Services.Interfaces;
    using SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

    using Throw = Ellavan.Common.Sit.Throw;

    internal class ObjectConverter : IConverter<SiteContentObject, SPObject>
    {
        private readonly IContextIdGenerator<Guid> _generator;

        public ObjectConverter(IContextIdGenerator<Guid> generator)
        {
            _generator = Throw.IfNullElseReturn(generator, nameof(generator));
        }

        public SPObject Convert(SiteContentObject source)
        {
            var objectId = _generator.GenerateId(source.Id.Id);
            // An empty parent Guid marks an object with no parent and gives -1 instead of a
            // generated id, so the generator is never asked for an id for Guid.Empty.
            var parentId = source.Id.ParentId != Guid.Empty ? _generator.GenerateId(source.Id.ParentId) : -1;
            return new SPObject(objectId, source.Name, source.Url, EnumConverter.Convert(source.GetObjectType()), parentId, EnumConverter.Convert(EnumConverter.GetAnonymousPermissions(source)), source.HasUniqueRoleAssignments, source.Id.Id);
        }
    }
}
