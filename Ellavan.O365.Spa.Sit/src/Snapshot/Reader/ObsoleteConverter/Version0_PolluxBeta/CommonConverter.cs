/*
 * Converts entities read from an older snapshot format into the current snapshot entity types.
 * Each public getter wraps a private method or an inline lambda in a ConverterFunction, so a
 * caller fetches one IConverter per entity kind and runs it itself. Collection converters use LINQ
 * Select, so mapping is deferred until the result is enumerated and is redone on every
 * enumeration. Enum-typed values all go through one shared EnumConverter. Constructor arguments
 * with no matching source value are filled with constants such as false, string.Empty and
 * SharingDomainRestrictionMode.Unknown.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    internal class CommonConverter : ICommonConverter
    {
        /// <summary>
        /// One EnumConverter instance, created in the constructor and reused by every converter
        /// this class hands out, including those already returned by the getters.
        /// </summary>
        private readonly EnumConverter enumConverter;

        public CommonConverter()
        {
            enumConverter = new EnumConverter();
        }

        public IConverter<Tenant, O365.Spa.Sit.Snapshot.Entity.Common.Tenant> GetTenantConverter()
        {
            // Passes the ConvertTenant method group, so the returned converter calls back into
            // this instance and its enumConverter.
            return new ConverterFunction<Tenant, O365.Spa.Sit.Snapshot.Entity.Common.Tenant>(ConvertTenant);
        }

        public IConverter<IEnumerable<SiteCollection>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.SiteCollection>>
            GetSiteCollectionsConverter()
        {
            return new ConverterFunction
                    <IEnumerable<SiteCollection>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.SiteCollection>>(
                    ConvertSiteCollections);
        }

        public IConverter<IEnumerable<Level>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.Level>>
            GetLevelsConverter()
        {
            return new ConverterFunction
                <IEnumerable<Level>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.Level>>(ConvertLevels);
        }

        public IConverter<IEnumerable<Principal>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.Principal>>
            GetPrincipalsConverter()
        {
            return new ConverterFunction
            <IEnumerable<Principal>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.Principal>>(ConvertPrincipals);
        }

        public IConverter<IEnumerable<PrincipalMembership>,
                IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.PrincipalMembership>> GetPrincipalMembershipsConverter(
        )
        {
            // Copies ParentId and ChildId unchanged and needs no enum mapping, so the mapping is
            // written inline instead of in a private helper.
            return new ConverterFunction
            <IEnumerable<PrincipalMembership>, IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.PrincipalMembership>>(
                principalMemberships => principalMemberships.Select(principalMembership => new O365.Spa.Sit.Snapshot.Entity.Common.PrincipalMembership(
                    principalMembership.ParentId,
                    principalMembership.ChildId)));
        }

        public IConverter<IEnumerable<PrincipalToSourceRelation>,
            IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.PrincipalToSourceRelation>>
            GetPrincipalToSourceRelationsConverter()
        {
            return new ConverterFunction
            <IEnumerable<PrincipalToSourceRelation>,
                IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.PrincipalToSourceRelation>>(ConvertPrincipalToSourceRelations);
        }

        public IConverter<IEnumerable<WindowsActiveDirectoryPrincipalSource>,
            IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.WindowsActiveDirectoryPrincipalSource>>
            GetWindowsActiveDirectoryPrincipalSourcesConverter()
        {
            // Copies Id, PrincipalName, PrincipalSid and DomainFQDN straight across. The source
            // sequence is read lazily when the result is enumerated.
            return new ConverterFunction<IEnumerable<WindowsActiveDirectoryPrincipalSource>,
                IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.WindowsActiveDirectoryPrincipalSource>>(
                windowsActiveDirectoryPrincipalSources =>
                    windowsActiveDirectoryPrincipalSources.Select(windowsActiveDirectoryPrincipalSource =>
                        new O365.Spa.Sit.Snapshot.Entity.Common.WindowsActiveDirectoryPrincipalSource(
                            windowsActiveDirectoryPrincipalSource.Id, windowsActiveDirectoryPrincipalSource.PrincipalName, windowsActiveDirectoryPrincipalSource.PrincipalSid,
                            windowsActiveDirectoryPrincipalSource.DomainFQDN)));
        }

        private O365.Spa.Sit.Snapshot.Entity.Common.Tenant ConvertTenant(Tenant tenant)
        {
            // Url, Name, Id and the two claim flags are copied directly. The sixth argument is
            // always false. SharingCapabilities and ODBSharingCapabilities each go through an
            // EnumConverter overload, and the domain restriction mode is always Unknown.
            var result = new O365.Spa.Sit.Snapshot.Entity.Common.Tenant(tenant.Url, tenant.Name, tenant.Id, tenant.ShowAllUsersClaim,
                tenant.ShowEveryoneClaim, false, enumConverter.Convert(tenant.SharingCapabilities),
                enumConverter.Convert(tenant.ODBSharingCapabilities), O365.Spa.Sit.Snapshot.Entity.Enums.SharingDomainRestrictionMode.Unknown);
            return result;
        }

        private IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.SiteCollection> ConvertSiteCollections(IEnumerable<SiteCollection> siteCollections)
        {
            // Select throws ArgumentNullException at once on a null sequence, but converts no
            // element until the caller enumerates. A null element fails only at that later point,
            // inside ConvertSiteCollection.
            var result = siteCollections.Select(ConvertSiteCollection);
            return result;
        }

        private O365.Spa.Sit.Snapshot.Entity.Common.SiteCollection ConvertSiteCollection(SiteCollection siteCollection)
        {
            // Four values are mapped through enumConverter: LockStatus, Type, SharingCapabilities
            // and DenyAddAndCustomizePages. The last four arguments are constants: Unknown, two
            // empty strings and false.
            var result = new O365.Spa.Sit.Snapshot.Entity.Common.SiteCollection(siteCollection.Id, siteCollection.Url, siteCollection.Name,
                siteCollection.SharePointOnlineId,
                siteCollection.RootSiteId, siteCollection.RestrictLimitedAccessPermissions, enumConverter.Convert(siteCollection.LockStatus),
                enumConverter.Convert(siteCollection.Type), enumConverter.Convert(siteCollection.SharingCapabilities), enumConverter.Convert(siteCollection.DenyAddAndCustomizePages),
                O365.Spa.Sit.Snapshot.Entity.Enums.SharingDomainRestrictionMode.Unknown, string.Empty, string.Empty, false);
            return result;
        }

        private IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.Level> ConvertLevels(IEnumerable<Level> levels)
        {
            // Deferred like the other collection conversions, so each pass over the result builds
            // new Level objects.
            var result = levels.Select(ConvertLevel);
            return result;
        }

        private O365.Spa.Sit.Snapshot.Entity.Common.Level ConvertLevel(Level level)
        {
            // Only Permissions needs mapping. Id and Name are copied as they are.
            var result = new O365.Spa.Sit.Snapshot.Entity.Common.Level(level.Id, level.Name, enumConverter.Convert(level.Permissions));
            return result;
        }

        private IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.Principal> ConvertPrincipals(IEnumerable<Principal> principals)
        {
            var result = principals.Select(ConvertPrincipal);
            return result;
        }

        private O365.Spa.Sit.Snapshot.Entity.Common.Principal ConvertPrincipal(Principal principal)
        {
            // principal.Name fills both the second and the third argument. The fifth argument is
            // string.Empty and the eighth is false. Type and WellKnownType are mapped separately
            // through enumConverter.
            var result = new O365.Spa.Sit.Snapshot.Entity.Common.Principal(principal.Id, principal.Name, principal.Name, principal.AadId, string.Empty,
                principal.RoleTemplateId,
                principal.IsDynamic, false, enumConverter.Convert(principal.Type), enumConverter.Convert(principal.WellKnownType));
            return result;
        }

        private IEnumerable<O365.Spa.Sit.Snapshot.Entity.Common.PrincipalToSourceRelation> ConvertPrincipalToSourceRelations(
            IEnumerable<PrincipalToSourceRelation> relations)
        {
            // Deferred. Enumerating the result twice runs ConvertPrincipalToSourceRelation twice
            // for each relation.
            var result = relations.Select(ConvertPrincipalToSourceRelation);

            return result;
        }

        private O365.Spa.Sit.Snapshot.Entity.Common.PrincipalToSourceRelation ConvertPrincipalToSourceRelation(PrincipalToSourceRelation relation)
        {
            // PrincipalId and SourceId pass through unchanged. Only SourceType is mapped to the
            // new enum.
            var result = new O365.Spa.Sit.Snapshot.Entity.Common.PrincipalToSourceRelation(relation.PrincipalId, relation.SourceId,
                enumConverter.Convert(relation.SourceType));

            return result;
        }
    }
}
