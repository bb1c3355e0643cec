/*
 * Declares eight converters from Alcyone site collection entities to current Entity.SiteCollection
 * types, one for each entity-typed getter of the Alcyone site collection reader. The three int
 * sequences that reader also yields have no converter here.
 */
using Ellavan.Spa.Common.Converter;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
    interface ISiteCollectionSnapshotConverter
    {
        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.Administrator, Entity.SiteCollection.Administrator> GetAdministratorConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.SPGroup, Entity.SiteCollection.SPGroup> GetGroupConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.SPGroupMembership, Entity.SiteCollection.SPGroupMembership> GetGroupMembershipConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.SPGroupPermission, Entity.SiteCollection.SPGroupPermission> GetGroupPermissionConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.SPObject, Entity.SiteCollection.SPObject> GetObjectConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.PrincipalPermissions, Entity.SiteCollection.PrincipalPermissions> GetPrincipalPermissionsConverter();

        /// <summary>
        /// Metrics come from the reader's single IProvider getter, so this converter handles one
        /// value per site collection rather than a sequence.
        /// </summary>
        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.SiteCollectionMetrics, Entity.SiteCollection.SiteCollectionMetrics> GetSiteCollectionMetricsConverter();

        IConverter<Obsolete.Version1_Alcyone.Entity.SiteCollection.SPUser, Entity.SiteCollection.SPUser> GetUserConverter();
    }
}
