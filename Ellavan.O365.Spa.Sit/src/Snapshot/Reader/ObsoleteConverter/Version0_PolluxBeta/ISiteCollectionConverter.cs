/*
 * Lists converters from older-format site collection entities to current ones. Each maps a whole
 * sequence: principal permissions, groups, group memberships, group permissions and objects.
 */
using System;
using System.Collections.Generic;
using ObsoleteSiteCollection = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection;
using SiteCollection = Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    /// <summary>
    /// The file-level aliases are used throughout: ObsoleteSiteCollection is the source and
    /// SiteCollection the target of every converter.
    /// </summary>
    interface ISiteCollectionConverter
    {
        IConverter<IEnumerable<ObsoleteSiteCollection.PrincipalPermission>, IEnumerable<SiteCollection.PrincipalPermission>> GetPrincipalPermissionConverter();
        IConverter<IEnumerable<ObsoleteSiteCollection.SpoGroup>, IEnumerable<SiteCollection.SpoGroup>> GetSpoGroupConverter();
        IConverter<IEnumerable<ObsoleteSiteCollection.SpoGroupMembership>, IEnumerable<SiteCollection.SpoGroupMembership>> GetSpoGroupMembershipConverter();
        IConverter<IEnumerable<ObsoleteSiteCollection.SpoGroupPermission>, IEnumerable<SiteCollection.SpoGroupPermission>> GetSpoGroupPermissionConverter();
        IConverter<IEnumerable<ObsoleteSiteCollection.SpoObject>, IEnumerable<SiteCollection.SpoObject>> GetSpoObjectConverter();
    }
}
