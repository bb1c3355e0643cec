/*
 * Maps each obsolete snapshot enum to the current enum of the same name by a numeric cast, with
 * one overload per type chosen by the argument's compile-time type. The cast keeps the underlying
 * value, so correctness depends on both enums assigning the same numbers to matching members. A
 * value that has no member in the target enum is not rejected; it carries over as an unnamed
 * value.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta
{
    using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums;

    /// <summary>
    /// Holds no state, so one instance can serve any number of conversions.
    /// </summary>
    internal class EnumConverter
    {
        /// <summary>
        /// Example: an obsolete value whose underlying number is 2 becomes the current value whose
        /// underlying number is 2, whatever either member is called.
        /// </summary>
        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.DenyAddAndCustomizePages Convert(DenyAddAndCustomizePages denyAddAndCustomizePages)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.DenyAddAndCustomizePages)denyAddAndCustomizePages;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.ListTemplateType Convert(ListTemplateType listTemplateType)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.ListTemplateType)listTemplateType;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.LockStatus Convert(LockStatus lockStatus)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.LockStatus)lockStatus;

        /// <summary>
        /// Any combination of bits carries through unchanged, because the cast copies the whole
        /// underlying value.
        /// </summary>
        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.Permissions Convert(Permissions permissions)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.Permissions)permissions;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalSourceType Convert(
            PrincipalSourceType principalSourceType)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalSourceType)principalSourceType;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalType Convert(PrincipalType principalType)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalType)principalType;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingCapabilities Convert(
            SharingCapabilities sharingCapabilities)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingCapabilities)sharingCapabilities;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SiteCollectionType Convert(
            SiteCollectionType siteCollectionType)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SiteCollectionType)siteCollectionType;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType Convert(SpoObjectType spoObjectType)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SpoObjectType)spoObjectType;

        public Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.WellKnownType Convert(WellKnownType wellKnownType)
            => (Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.WellKnownType)wellKnownType;
    }
}
