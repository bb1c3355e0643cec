/*
 * Lists converters that turn the older shared entity types into the current ones, one converter
 * per entity kind.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    // Inside the namespace, so that "Common" names this alias rather than the namespace Ellavan.Common.
    using ObsoleteCommon = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Common;
    using Common = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;

    /// <summary>
    /// Types are written through the two aliases, with ObsoleteCommon as the source and Common as
    /// the target of each converter.
    /// </summary>
    interface ICommonConverter
    {
        /// <summary>
        /// Only the tenant converts as a single object. Every other converter maps a whole sequence
        /// to a sequence, so callers pass the full old collection at once.
        /// </summary>
        IConverter<ObsoleteCommon.Tenant, Common.Tenant> GetTenantConverter();
        IConverter<IEnumerable<ObsoleteCommon.SiteCollection>, IEnumerable<Common.SiteCollection>> GetSiteCollectionsConverter();
        IConverter<IEnumerable<ObsoleteCommon.Level>, IEnumerable<Common.Level>> GetLevelsConverter();
        IConverter<IEnumerable<ObsoleteCommon.Principal>, IEnumerable<Common.Principal>> GetPrincipalsConverter();
        IConverter<IEnumerable<ObsoleteCommon.PrincipalMembership>, IEnumerable<Common.PrincipalMembership>> GetPrincipalMembershipsConverter();
        IConverter<IEnumerable<ObsoleteCommon.PrincipalToSourceRelation>, IEnumerable<Common.PrincipalToSourceRelation>> GetPrincipalToSourceRelationsConverter();
        IConverter<IEnumerable<ObsoleteCommon.WindowsActiveDirectoryPrincipalSource>, IEnumerable<Common.WindowsActiveDirectoryPrincipalSource>> GetWindowsActiveDirectoryPrincipalSourcesConverter();
    }
}
