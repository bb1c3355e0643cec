/*
 * Converts entities and enums of the obsolete Version1_Meissa snapshot model into the current
 * Snapshot.Entity model, with one Convert overload per source type. Enum overloads cast the
 * underlying numeric value directly. Entity overloads copy fields into the new type's constructor
 * and call the enum overloads for nested enum fields. Fields the old model lacks get fixed values
 * such as false, string.Empty or SharingDomainRestrictionMode.Unknown. The class holds no state,
 * so overloads can run in any order, and the aliases below bind ambiguous names like Principal or
 * SiteCollection to the old model.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection;
using Ellavan.Spa.Common.Converter;
using PermissionLevel = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.Level;
using Principal = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.Principal;
using PrincipalMembership = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.PrincipalMembership;
using PrincipalPermission =
    Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection.PrincipalPermission;
using PrincipalToSourceRelation = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.PrincipalToSourceRelation;
using SiteCollection = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.SiteCollection;
using SpoGroup = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection.SpoGroup;
using SpoGroupMembership =
    Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection.SpoGroupMembership;
using SpoGroupPermission =
    Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection.SpoGroupPermission;
using SpoObject = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.SiteCollection.SpoObject;
using Tenant = Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.Tenant;
using WindowsActiveDirectoryPrincipalSource =
    Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version1_Meissa.Entity.Common.WindowsActiveDirectoryPrincipalSource;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Meissa
{
    /// <summary>
    /// Each IConverter pair maps an old-model type to its current counterpart, so a caller holding
    /// the class through one of these interfaces reaches the matching Convert overload; overload
    /// resolution on the argument's static type picks the conversion.
    /// </summary>
    internal class EntityConverter :
        IConverter<DenyAddAndCustomizePages, Snapshot.Entity.Enums.DenyAddAndCustomizePages>,
        IConverter<ListTemplateType, Snapshot.Entity.Enums.ListTemplateType>,
        IConverter<LockStatus, Snapshot.Entity.Enums.LockStatus>,
        IConverter<Permissions, Snapshot.Entity.Enums.Permissions>,
        IConverter<PrincipalSourceType, Snapshot.Entity.Enums.PrincipalSourceType>,
        IConverter<PrincipalType, Snapshot.Entity.Enums.PrincipalType>,
        IConverter<SharingCapabilities, Snapshot.Entity.Enums.SharingCapabilities>,
        IConverter<SiteCollectionType, Snapshot.Entity.Enums.SiteCollectionType>,
        IConverter<SpoObjectType, Snapshot.Entity.Enums.SpoObjectType>,
        IConverter<WellKnownType, Snapshot.Entity.Enums.WellKnownType>,
        IConverter<PermissionLevel, Snapshot.Entity.Common.Level>,
        IConverter<Principal, Snapshot.Entity.Common.Principal>,
        IConverter<PrincipalMembership, Snapshot.Entity.Common.PrincipalMembership>,
        IConverter<PrincipalToSourceRelation, Snapshot.Entity.Common.PrincipalToSourceRelation>,
        IConverter<SiteCollection, Snapshot.Entity.Common.SiteCollection>,
        IConverter<Tenant, Snapshot.Entity.Common.Tenant>,
        IConverter<WindowsActiveDirectoryPrincipalSource,
            Snapshot.Entity.Common.WindowsActiveDirectoryPrincipalSource>,
        IConverter<PrincipalPermission, Snapshot.Entity.SiteCollection.PrincipalPermission>,
        IConverter<SpoGroup, Snapshot.Entity.SiteCollection.SpoGroup>,
        IConverter<SpoGroupMembership, Snapshot.Entity.SiteCollection.SpoGroupMembership>,
        IConverter<SpoGroupPermission, Snapshot.Entity.SiteCollection.SpoGroupPermission>,
        IConverter<SpoObject, Snapshot.Entity.SiteCollection.SpoObject>
    {
        // The cast keeps the integer value, so it is only correct while both enums share numeric
        // values; a value undefined in the target enum passes through unchanged rather than
        // failing.
        public Snapshot.Entity.Enums.DenyAddAndCustomizePages Convert(DenyAddAndCustomizePages obj) =>
            (Snapshot.Entity.Enums.DenyAddAndCustomizePages)obj;

        public Snapshot.Entity.Enums.ListTemplateType Convert(ListTemplateType obj) =>
            (Snapshot.Entity.Enums.ListTemplateType)obj;

        // Like every enum overload here, this is a pure numeric cast with no lookup or validation.
        public Snapshot.Entity.Enums.LockStatus Convert(LockStatus obj) => (Snapshot.Entity.Enums.LockStatus)obj;

        // Any combination of bits is carried over as the same integer, so combined values convert
        // exactly as single ones do.
        public Snapshot.Entity.Enums.Permissions Convert(Permissions obj) => (Snapshot.Entity.Enums.Permissions)obj;

        public Snapshot.Entity.Enums.PrincipalSourceType Convert(PrincipalSourceType obj) =>
            (Snapshot.Entity.Enums.PrincipalSourceType)obj;

        public Snapshot.Entity.Enums.PrincipalType Convert(PrincipalType obj) =>
            (Snapshot.Entity.Enums.PrincipalType)obj;

        public Snapshot.Entity.Enums.SharingCapabilities Convert(SharingCapabilities obj) =>
            (Snapshot.Entity.Enums.SharingCapabilities)obj;

        public Snapshot.Entity.Enums.SiteCollectionType Convert(SiteCollectionType obj) =>
            (Snapshot.Entity.Enums.SiteCollectionType)obj;

        public Snapshot.Entity.Enums.SpoObjectType Convert(SpoObjectType obj) =>
            (Snapshot.Entity.Enums.SpoObjectType)obj;

        public Snapshot.Entity.Enums.WellKnownType Convert(WellKnownType obj) =>
            (Snapshot.Entity.Enums.WellKnownType)obj;

        // The nested Permissions value goes through the Permissions overload, while Id and Name
        // are copied unchanged.
        public Snapshot.Entity.Common.Level Convert(PermissionLevel obj) =>
            new Snapshot.Entity.Common.Level(obj.Id, obj.Name, Convert(obj.Permissions));

        // obj.Name fills two consecutive constructor arguments, one string argument is always
        // string.Empty and one boolean is always false, because the old Principal has no source
        // for them; Type and WellKnownType are converted by their enum overloads.
        public Snapshot.Entity.Common.Principal Convert(Principal obj) =>
            new Snapshot.Entity.Common.Principal(
                obj.Id,
                obj.Name,
                obj.Name,
                obj.AadId,
                string.Empty,
                obj.RoleTemplateId,
                obj.IsDynamic,
                false,
                Convert(obj.Type),
                Convert(obj.WellKnownType)
            );

        // Parent and child ids are copied in the same order, so membership direction is preserved.
        public Snapshot.Entity.Common.PrincipalMembership Convert(PrincipalMembership obj) =>
            new Snapshot.Entity.Common.PrincipalMembership(obj.ParentId, obj.ChildId);

        // SourceType is converted by the PrincipalSourceType overload; both ids are copied without
        // checking that the referenced principal or source exists.
        public Snapshot.Entity.Common.PrincipalToSourceRelation Convert(PrincipalToSourceRelation obj) =>
            new Snapshot.Entity.Common.PrincipalToSourceRelation(
                obj.PrincipalId,
                obj.SourceId,
                Convert(obj.SourceType)
            );

        // Four enum fields go through their own overloads. The last four arguments are constants,
        // so every converted site collection gets SharingDomainRestrictionMode.Unknown, two empty
        // strings and false, whatever the old data held.
        public Snapshot.Entity.Common.SiteCollection Convert(SiteCollection obj) =>
            new Snapshot.Entity.Common.SiteCollection(
                obj.Id,
                obj.Url,
                obj.Name,
                obj.SharePointOnlineId,
                obj.RootSiteId,
                obj.RestrictLimitedAccessPermissions,
                Convert(obj.LockStatus),
                Convert(obj.Type),
                Convert(obj.SharingCapabilities),
                Convert(obj.DenyAddAndCustomizePages),
                Snapshot.Entity.Enums.SharingDomainRestrictionMode.Unknown,
                string.Empty,
                string.Empty,
                false
            );

        // Url comes first, then Name and Id. One boolean is always false and the restriction mode
        // is always Unknown. SharingCapabilities and ODBSharingCapabilities both use the same
        // SharingCapabilities overload.
        public Snapshot.Entity.Common.Tenant Convert(Tenant obj) =>
            new Snapshot.Entity.Common.Tenant(
                obj.Url,
                obj.Name,
                obj.Id,
                obj.ShowAllUsersClaim,
                obj.ShowEveryoneClaim,
                false,
                Convert(obj.SharingCapabilities),
                Convert(obj.ODBSharingCapabilities),
                Snapshot.Entity.Enums.SharingDomainRestrictionMode.Unknown
            );

        // A plain field copy with no enum conversion or defaults.
        public Snapshot.Entity.Common.WindowsActiveDirectoryPrincipalSource Convert(
            WindowsActiveDirectoryPrincipalSource obj) =>
            new Snapshot.Entity.Common.WindowsActiveDirectoryPrincipalSource(
                obj.Id,
                obj.PrincipalName,
                obj.PrincipalSid,
                obj.DomainFQDN
            );

        // Arguments are passed as level, principal, then object id; ids are not checked against
        // other converted entities.
        public Snapshot.Entity.SiteCollection.PrincipalPermission Convert(PrincipalPermission obj) =>
            new Snapshot.Entity.SiteCollection.PrincipalPermission(obj.LevelId, obj.PrincipalId, obj.SpoObjectId);

        // Only Id and Title come from the old group; the third argument is always false.
        public Snapshot.Entity.SiteCollection.SpoGroup Convert(SpoGroup obj) =>
            new Snapshot.Entity.SiteCollection.SpoGroup(
                obj.Id,
                obj.Title,
                false
            );

        // Group id precedes principal id, matching the constructor's order.
        public Snapshot.Entity.SiteCollection.SpoGroupMembership Convert(SpoGroupMembership obj) =>
            new Snapshot.Entity.SiteCollection.SpoGroupMembership(obj.GroupId, obj.PrincipalId);

        // Same id order as PrincipalPermission, with the group id in the principal's position.
        public Snapshot.Entity.SiteCollection.SpoGroupPermission Convert(SpoGroupPermission obj) =>
            new Snapshot.Entity.SiteCollection.SpoGroupPermission(obj.LevelId, obj.SpoGroupId, obj.SpoObjectId);

        // ParentId and HasUniquePermissions are copied as is, so the object hierarchy and
        // permission inheritance keep their old shape; Type goes through the SpoObjectType
        // overload.
        public Snapshot.Entity.SiteCollection.SpoObject Convert(SpoObject obj) =>
            new Snapshot.Entity.SiteCollection.SpoObject(
                obj.Id,
                obj.Url,
                obj.Name,
                obj.ParentId,
                obj.SharePointOnlineId,
                Convert(obj.Type),
                obj.HasUniquePermissions
            );
    }
}
