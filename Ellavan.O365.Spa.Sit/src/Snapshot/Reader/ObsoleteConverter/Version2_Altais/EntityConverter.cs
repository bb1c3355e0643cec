/*
 * Translates snapshot entities read in the obsolete Version2_Altais layout into the current
 * snapshot entity types, one Convert overload per source type. Enum values are carried over by
 * cast, and composite entities are rebuilt through their constructors, calling the enum overloads
 * for their enum-typed members. The compiler picks each overload from the static type of the
 * argument, so nested calls resolve without any dispatch code. The class holds no state, so the
 * order in which entities are converted does not matter.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version2_Altais
{
    using Ellavan.Spa.Common.Converter;
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common;
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Enums;
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection;
    using Common = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
    using Enums = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
    using SiteCollection = Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
    using ObsoleteCommon = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.Common;

    /// <summary>
    /// A single instance serves as the converter for every listed pair, since each IConverter
    /// interface is implemented by the matching Convert overload below.
    /// </summary>
    internal class EntityConverter :
        IConverter<DenyAddAndCustomizePages, Enums.DenyAddAndCustomizePages>,
        IConverter<ListTemplateType, Enums.ListTemplateType>,
        IConverter<LockStatus, Enums.LockStatus>,
        IConverter<WellKnownType, Enums.WellKnownType>,
        IConverter<PrincipalSourceType, Enums.PrincipalSourceType>,
        IConverter<Permissions, Enums.Permissions>,
        IConverter<PrincipalType, Enums.PrincipalType>,
        IConverter<SharingCapabilities, Enums.SharingCapabilities>,
        IConverter<SiteCollectionType, Enums.SiteCollectionType>,
        IConverter<SpoObjectType, Enums.SpoObjectType>,

        IConverter<Level, Common.Level>,
        IConverter<Principal, Common.Principal>,
        IConverter<PrincipalMembership, Common.PrincipalMembership>,
        IConverter<PrincipalToSourceRelation, Common.PrincipalToSourceRelation>,
        IConverter<ObsoleteCommon.SiteCollection, Common.SiteCollection>,
        IConverter<Tenant, Common.Tenant>,
        IConverter<WindowsActiveDirectoryPrincipalSource, Common.WindowsActiveDirectoryPrincipalSource>,

        IConverter<PrincipalPermission, SiteCollection.PrincipalPermission>,
        IConverter<SpoGroup, SiteCollection.SpoGroup>,
        IConverter<SpoGroupMembership, SiteCollection.SpoGroupMembership>,
        IConverter<SpoGroupPermission, SiteCollection.SpoGroupPermission>,
        IConverter<SpoObject, SiteCollection.SpoObject>
    {
        #region IConverter

        /// <summary>
        /// Every enum conversion is a plain cast, so the mapping is by underlying value, not by
        /// member name. A source value with no matching member in the target enum still casts
        /// without an exception and keeps its number.
        /// </summary>
        public Enums.DenyAddAndCustomizePages Convert(DenyAddAndCustomizePages source)
        {
            return (Enums.DenyAddAndCustomizePages)source;
        }
        public Enums.ListTemplateType Convert(ListTemplateType source)
        {
            return (Enums.ListTemplateType)source;
        }
        public Enums.LockStatus Convert(LockStatus source)
        {
            return (Enums.LockStatus)source;
        }
        public Enums.Permissions Convert(Permissions source)
        {
            return (Enums.Permissions)source;
        }
        public Enums.PrincipalSourceType Convert(PrincipalSourceType source)
        {
            return (Enums.PrincipalSourceType)source;
        }
        public Enums.PrincipalType Convert(PrincipalType source)
        {
            return (Enums.PrincipalType)source;
        }
        public Enums.SharingCapabilities Convert(SharingCapabilities source)
        {
            return (Enums.SharingCapabilities)source;
        }
        public Enums.SiteCollectionType Convert(SiteCollectionType source)
        {
            return (Enums.SiteCollectionType)source;
        }
        public Enums.SpoObjectType Convert(SpoObjectType source)
        {
            return (Enums.SpoObjectType)source;
        }
        public Enums.WellKnownType Convert(WellKnownType source)
        {
            return (Enums.WellKnownType)source;
        }
        /// <summary>
        /// Passes source.Permissions through the Permissions enum overload, so the permission bits
        /// keep their numeric value.
        /// </summary>
        public Common.Level Convert(Level source)
        {
            return new Common.Level(source.Id, source.Name, Convert(source.Permissions));
        }
        /// <summary>
        /// source.Name fills two constructor slots. An empty string and false fill two others as
        /// constants, not as values read from the source. Type and WellKnownType go through their
        /// enum overloads.
        /// </summary>
        public Common.Principal Convert(Principal source)
        {
            return new Common.Principal(source.Id, source.Name, source.Name, source.AadId, string.Empty, source.RoleTemplateId, source.IsDynamicGroup, false, Convert(source.Type), Convert(source.WellKnownType));
        }
        /// <summary>
        /// Copies the two identifiers unchanged. Pairs not listed among the class's IConverter
        /// interfaces, such as this one, are reachable only through an EntityConverter reference.
        /// </summary>
        public Common.TransitPrincipal Convert(TransitPrincipal source)
        {
            return new Common.TransitPrincipal(source.TransitId, source.PrincipalId);
        }
        public Common.PrincipalMembership Convert(PrincipalMembership source)
        {
            return new Common.PrincipalMembership(source.ParentId, source.ChildId);
        }
        public Common.PrincipalToSourceRelation Convert(PrincipalToSourceRelation source)
        {
            // The principal and source identifiers are copied as they are. Only SourceType is
            // mapped, through the PrincipalSourceType overload.
            return new Common.PrincipalToSourceRelation(source.PrincipalId, source.SourceId, Convert(source.SourceType));
        }
        /// <summary>
        /// Four enum members are mapped through their overloads. The trailing arguments are fixed
        /// constants: SharingDomainRestrictionMode.Unknown, two empty strings and false. Every
        /// converted site collection therefore gets those same values whatever the source held.
        /// </summary>
        public Common.SiteCollection Convert(ObsoleteCommon.SiteCollection source)
        {
            return new Common.SiteCollection(source.Id, source.Url, source.Name, source.SharePointOnlineId, source.RootSiteId, source.RestrictLimitedAccessPermissions,
                Convert(source.LockStatus), Convert(source.Type), Convert(source.SharingCapabilities), Convert(source.DenyAddAndCustomizePages),
                Enums.SharingDomainRestrictionMode.Unknown, string.Empty, string.Empty, false);
        }
        /// <summary>
        /// The constant false and SharingDomainRestrictionMode.Unknown are supplied rather than
        /// read from the source. Both sharing capability values, including ODBSharingCapabilities,
        /// go through the SharingCapabilities overload.
        /// </summary>
        public Common.Tenant Convert(Tenant source)
        {
            return new Common.Tenant(source.Url, source.Name, source.Id, source.ShowAllUsersClaim, source.ShowEveryoneClaim, false,
                Convert(source.SharingCapabilities), Convert(source.ODBSharingCapabilities), Enums.SharingDomainRestrictionMode.Unknown);
        }
        public Common.WindowsActiveDirectoryPrincipalSource Convert(WindowsActiveDirectoryPrincipalSource source)
        {
            return new Common.WindowsActiveDirectoryPrincipalSource(source.Id, source.PrincipalName, source.PrincipalSid, source.DomainFQDN);
        }
        public SiteCollection.PrincipalPermission Convert(PrincipalPermission source)
        {
            return new SiteCollection.PrincipalPermission(source.LevelId, source.PrincipalId, source.SpoObjectId);
        }
        /// <summary>
        /// Only Id and Title come from the source. The third constructor argument is always false.
        /// </summary>
        public SiteCollection.SpoGroup Convert(SpoGroup source)
        {
            return new SiteCollection.SpoGroup(source.Id, source.Title, false);
        }
        public SiteCollection.SpoGroupMembership Convert(SpoGroupMembership source)
        {
            return new SiteCollection.SpoGroupMembership(source.GroupId, source.PrincipalId);
        }
        public SiteCollection.SpoGroupPermission Convert(SpoGroupPermission source)
        {
            return new SiteCollection.SpoGroupPermission(source.LevelId, source.SpoGroupId, source.SpoObjectId);
        }
        /// <summary>
        /// Name and Type are handed to the constructor directly, without an enum overload.
        /// </summary>
        public Common.SnapshotProcessorInfo Convert(SnapshotProcessorInfo source)
        {
            return new Common.SnapshotProcessorInfo(source.Name, source.Type);
        }
        /// <summary>
        /// Unlike the site collection conversion, source.Type is passed straight to the constructor
        /// here, with no call to the SpoObjectType overload.
        /// </summary>
        public SiteCollection.SpoObject Convert(SpoObject source)
        {
            return new SiteCollection.SpoObject(source.Id, source.Url, source.Name, source.ParentId, source.SharePointOnlineId, source.Type, source.HasUniquePermissions);
        }
        /// <summary>
        /// The three identifier collections are passed by reference as they are. Whether the
        /// constructor copies them depends on SiteCollection.ObjectsSubtreeInfo.
        /// </summary>
        public SiteCollection.ObjectsSubtreeInfo Convert(ObjectsSubtreeInfo source)
        {
            return new SiteCollection.ObjectsSubtreeInfo(source.RootId, source.FilesIds, source.FoldersIds, source.ListItemIds);
        }
        /// <summary>
        /// source.Permissions is passed without the Permissions enum overload.
        /// </summary>
        public SiteCollection.EffectivePrincipalPermission Convert(EffectivePrincipalPermission source)
        {
            return new SiteCollection.EffectivePrincipalPermission(source.ObjectId, source.PrincipalId, source.Permissions);
        }
        #endregion IConverter

        /// <summary>
        /// Lies outside the IConverter region and has no matching interface, so callers must invoke
        /// it on the class type. All thirteen values, including Type and both expiration
        /// timestamps, are forwarded in their source form.
        /// </summary>
        public SiteCollection.SharingLink Convert(SharingLink source)
        {
            return new SiteCollection.SharingLink(source.Id, source.LevelId, source.ObjectId, source.SharePointGroupId,
                source.ClaimPrincipalId, source.CreatorPrincipalId, source.IsActive, source.IsDeleted, source.IsDefault, source.HasLinkClaim, source.Type,
                source.ExpirationDateTime, source.ExpirationModifiedDateTime);
        }
        /// <summary>
        /// Copies the link identifier, the principal identifier and InvitedBy in constructor order,
        /// without transforming any of them.
        /// </summary>
        public SiteCollection.SharingLinkMembership Convert(SharingLinkMembership source)
        {
            return new SiteCollection.SharingLinkMembership(source.LinkId, source.PrincipalId, source.InvitedBy);
        }
    }
}
