/*
 * Maps the site-collection records of an obsolete snapshot format onto the current snapshot entity
 * types. Each getter returns a converter that wraps a lambda, which applies a LINQ Select
 * projecting every old record into a new entity one to one. The getters share no state and need no
 * call order. Objects get an empty string for the new URL argument, and their type is cast to the
 * current SpoObjectType by underlying value, not by name.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    using System.Collections.Generic;
    using System.Linq;

    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.SiteCollection;
    using Ellavan.Spa.Common.Converter;

    using SpoObjectType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType;

    /// <summary>
    /// The site collection converter.
    /// </summary>
    internal class SiteCollectionConverter : ISiteCollectionConverter
    {
        /// <summary>
        /// The get principal permission converter.
        /// </summary>
        /// <returns>
        /// The <see cref="IConverter{T,TR}"/>.
        /// </returns>
        public IConverter<IEnumerable<PrincipalPermission>, IEnumerable<Snapshot.Entity.SiteCollection.PrincipalPermission>>
            GetPrincipalPermissionConverter()
        {
            // The constructor takes its arguments by position, so LevelId, PrincipalId and
            // SpoObjectId must stay in this order. Select is lazy, so records are built only when
            // the result is enumerated, and built again on each enumeration; a null input throws
            // ArgumentNullException as soon as the lambda runs.
            return new ConverterFunction<IEnumerable<PrincipalPermission>, IEnumerable<Snapshot.Entity.SiteCollection.PrincipalPermission>>(
                principalPermissions => principalPermissions.Select(
                    pp => new Snapshot.Entity.SiteCollection.PrincipalPermission(
                              pp.LevelId,
                              pp.PrincipalId,
                              pp.SpoObjectId)));
        }

        /// <summary>
        /// The get spo group converter.
        /// </summary>
        /// <returns>
        /// The <see cref="IConverter{T,TR}"/>.
        /// </returns>
        public IConverter<IEnumerable<SpoGroup>, IEnumerable<Snapshot.Entity.SiteCollection.SpoGroup>> GetSpoGroupConverter()
        {
            // The obsolete group carries only Id and Title, so every converted group gets false
            // for the third constructor argument whatever the source held; an empty input gives an
            // empty sequence.
            return new ConverterFunction<IEnumerable<SpoGroup>, IEnumerable<Snapshot.Entity.SiteCollection.SpoGroup>>(
                spoGroups => spoGroups.Select(
                    sg => new Snapshot.Entity.SiteCollection.SpoGroup(sg.Id, sg.Title, false)));
        }

        /// <summary>
        /// The get spo group membership converter.
        /// </summary>
        /// <returns>
        /// The <see cref="IConverter{T,TR}"/>.
        /// </returns>
        public IConverter<IEnumerable<SpoGroupMembership>, IEnumerable<Snapshot.Entity.SiteCollection.SpoGroupMembership>>
            GetSpoGroupMembershipConverter()
        {
            // The result has exactly one membership per input row, in input order, with no merging
            // of duplicate GroupId and PrincipalId pairs and no check that the referenced group
            // exists.
            return new ConverterFunction<IEnumerable<SpoGroupMembership>, IEnumerable<Snapshot.Entity.SiteCollection.SpoGroupMembership>>(
                spoGroupMemberships => spoGroupMemberships.Select(
                    spoGroupMembership => new Snapshot.Entity.SiteCollection.SpoGroupMembership(
                                              spoGroupMembership.GroupId,
                                              spoGroupMembership.PrincipalId)));
        }

        /// <summary>
        /// The get spo group permission converter.
        /// </summary>
        /// <returns>
        /// The <see cref="IConverter{T,TR}"/>.
        /// </returns>
        public IConverter<IEnumerable<SpoGroupPermission>, IEnumerable<Snapshot.Entity.SiteCollection.SpoGroupPermission>>
            GetSpoGroupPermissionConverter()
        {
            // This matches the principal permission converter but keys on SpoGroupId; arguments
            // pass by position as LevelId, SpoGroupId, SpoObjectId, so swapping two ids of the
            // same type would still compile and silently mix up fields.
            return new ConverterFunction<IEnumerable<SpoGroupPermission>, IEnumerable<Snapshot.Entity.SiteCollection.SpoGroupPermission>>(
                spoGroupPermissions => spoGroupPermissions.Select(
                    sgp => new Snapshot.Entity.SiteCollection.SpoGroupPermission(
                               sgp.LevelId,
                               sgp.SpoGroupId,
                               sgp.SpoObjectId)));
        }

        /// <summary>
        /// The get spo object converter.
        /// </summary>
        /// <returns>
        /// The <see cref="IConverter{T,TR}"/>.
        /// </returns>
        public IConverter<IEnumerable<SpoObject>, IEnumerable<Snapshot.Entity.SiteCollection.SpoObject>> GetSpoObjectConverter()
        {
            // DocumentUrl is not existent by obsolete snapshot
            return new ConverterFunction<IEnumerable<SpoObject>, IEnumerable<Snapshot.Entity.SiteCollection.SpoObject>>(
                spoObjects => spoObjects.Select(
                    o => new Snapshot.Entity.SiteCollection.SpoObject(
                             o.Id,
                             o.Url,
                             o.Name,
                             o.ParentId,
                             string.Empty,
                             (SpoObjectType)o.Type,
                             o.HasUniquePermissions)));
        }
    }
}
