/*
 * Turns a source site collection object into a snapshot SiteCollection entity. Each result gets an
 * id from the injected generator and carries the backup counts fixed when the converter is built.
 * The first two administrators, taken in the collection's enumeration order, fill the admin and
 * designer ids.
 */
namespace Ellavan.Spa.Sit.Snapshot.Converter
{
    using System.Linq;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Converter;
    using Ellavan.Spa.Common.IdGenerator;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
    using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
    using Ellavan.Spa.Sit.Snapshot.Adapter.Converter;
    using Ellavan.Spa.Sit.Snapshot.Entity.Common;

    internal class SiteCollectionConverter : IConverter<STSiteCollection, SiteCollection>
    {
        /// <summary>
        /// Determines the current backup metrics.
        /// </summary>
        private readonly int _backupCount;

        /// <summary>
        /// Determines the current backup restore metrics.
        /// </summary>
        private readonly int _backupRestoreCount;

        /// <summary>
        /// Id generator for SiteCollection entities.
        /// </summary>
        private readonly IIdGenerator _idGenerator;

        /// <summary>
        /// Both counts are stored once and copied into every entity this instance converts.
        /// </summary>
        public SiteCollectionConverter(int backupCount, int backupRestoreCount, IIdGenerator idGenerator)
        {
            _backupCount = backupCount;
            _backupRestoreCount = backupRestoreCount;
            _idGenerator = Throw.IfNullElseReturn<IIdGenerator>(idGenerator, typeof(IIdGenerator).Name);
        }

        public SiteCollection Convert(STSiteCollection source)
        {
            // The id comes from the generator on every call, so it depends on the generator's
            // sequence and not on the source.
            int siteCollectionId = _idGenerator.GenerateId();

            // -1 marks an absent role: with no administrators both ids stay -1, and with exactly
            // one, only designerId stays -1.
            int newAdminId = -1;
            int designerId = -1;
            if (source.Administrators.Count > 0)
            {
                // ElementAt picks by position, so which administrator counts as first or second
                // depends on the order of Administrators.
                newAdminId = source.Administrators.ElementAt(0).Id;
            }
            if (source.Administrators.Count > 1)
            {
                designerId = source.Administrators.ElementAt(1).Id;
            }

            return new SiteCollection(siteCollectionId,
                source.Name,
                source.Url,
                source.Id.Id,
                _backupCount,
                _backupRestoreCount,
                newAdminId,
                designerId,
                EnumConverter.Convert(source.LockStatus),
                source.RestrictLimitedAccessPermissions,
                source.ShareByLinkEnabled);
        }
    }
}
