/*
 * Decides whether a principal's permission on a SharePoint object counts as a risk under site
 * collection and tenant sharing settings. External principals go through two stages: a gate driven
 * by the sharing flags, then a domain check against both the site collection and tenant domain
 * lists. Permission masks are tested as groups of required bits. Sharing capabilities of tenant
 * and site collection are merged into one effective value. The class is static and keeps no state.
 */
using System;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert.RiskSettings;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    static class RiskExpertHelper
    {
        public static bool IsRiskExternalPrincipal(Principal principal, SiteCollectionExpertSettings settings)
        {
            if (!GrantAllWindowUsersRiskExternalPrincipal(principal, settings) &&
                !IsRiskUnexistingExternalPrincipal(principal, settings))
                return false;

            return IsRiskExternalPrincipalEmail(principal.Email, settings);
        }

        /// <summary>
        /// Neither allow flag set means no principal passes this route; otherwise existing external
        /// users pass outright and well-known principals pass only through the claim flags.
        /// </summary>
        private static bool GrantAllWindowUsersRiskExternalPrincipal(Principal principal, SiteCollectionExpertSettings settings)
        {
            if ((settings.ExternalPrincipalRiskSettings.AllowExistingExternalUserSharing || settings.ExternalPrincipalRiskSettings.AllowAnyExternalUserSharing))
            {
                if (IsExistingExternalPrincipal(principal))
                    return true;

                return IsGrantExternalPrincipal(
                    principal,
                    settings.ExternalPrincipalRiskSettings.ShowEveryoneClaim,
                    settings.ExternalPrincipalRiskSettings.ShowAllUsersClaim);
            }
            return false;
        }

        public static bool IsObjectFolder(SpoObjectType objectType)
        {
            return objectType == SpoObjectType.ListItemFolder;
        }

        public static bool IsObjectFile(SpoObjectType objectType)
        {
            return objectType == SpoObjectType.ListItemFile;
        }

        /// <summary>
        /// Each bit is tested on its own, so a mask with Open, ViewPages and ViewListItems but not
        /// EditListItems returns false.
        /// </summary>
        public static bool IsEditPermission(Permissions permissions)
        {
            return (permissions & Permissions.Open) != 0
                   && (permissions & Permissions.ViewPages) != 0
                   && (permissions & Permissions.ViewListItems) != 0
                   && (permissions & Permissions.EditListItems) != 0;
        }

        public static bool IsRemovePermission(Permissions permissions)
        {
            return (permissions & Permissions.Open) != 0
                   && (permissions & Permissions.ViewPages) != 0
                   && (permissions & Permissions.ViewListItems) != 0
                   && (permissions & Permissions.DeleteListItems) != 0;
        }

        /// <summary>
        /// Edit and Remove checks each add one bit to this base set of three.
        /// </summary>
        public static bool IsAnyPermission(Permissions permissions)
        {
            return (permissions & Permissions.Open) != 0
                   && (permissions & Permissions.ViewPages) != 0
                   && (permissions & Permissions.ViewListItems) != 0;
        }

        /// <summary>
        /// The site collection value wins only when it is no more permissive than the tenant value;
        /// for example tenant ExternalUserAndGuestSharing with site ExternalUserSharingOnly gives
        /// ExternalUserSharingOnly, while tenant ExternalUserSharingOnly with site
        /// ExternalUserAndGuestSharing gives ExternalUserSharingOnly from the tenant.
        /// </summary>
        public static SharingCapabilities GetEffectiveSharingCapabilities(SharingCapabilities tenant, SharingCapabilities sc)
        {
            switch (tenant)
            {
                case SharingCapabilities.Disabled:
                    // if tenant sharing capabilities equal Disabled then Everyone sharing disabled
                    return tenant;

                case SharingCapabilities.ExternalUserSharingOnly:
                    switch (sc)
                    {
                        case SharingCapabilities.Disabled:
                        case SharingCapabilities.ExistingExternalUserSharingOnly:
                        case SharingCapabilities.ExternalUserSharingOnly:
                            return sc;
                    }
                    // Any site value not listed above, including ExternalUserAndGuestSharing,
                    // falls back to the tenant value.
                    return tenant;

                case SharingCapabilities.ExternalUserAndGuestSharing:
                    switch (sc)
                    {
                        case SharingCapabilities.Disabled:
                        case SharingCapabilities.ExistingExternalUserSharingOnly:
                        case SharingCapabilities.ExternalUserSharingOnly:
                            return sc;
                    }
                    return tenant;

                case SharingCapabilities.ExistingExternalUserSharingOnly:
                    // Under ExistingExternalUserSharingOnly only a Disabled site value is
                    // stricter, so every other site value yields the tenant value.
                    return sc == SharingCapabilities.Disabled ? sc : tenant;

                default:
                    // Tenant values outside the four handled cases are rejected rather than
                    // merged.
                    throw new ArgumentException("tenant");
            }
        }

        /// <summary>
        /// ExistingExternalUserSharingOnly returns false here; it is reported separately by
        /// IsOnlyExistingExternalSharing.
        /// </summary>
        public static bool IsAnyExternalSharing(SharingCapabilities sharingCapabilities)
        {
            switch (sharingCapabilities)
            {
                case SharingCapabilities.ExternalUserAndGuestSharing:
                case SharingCapabilities.ExternalUserSharingOnly:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsOnlyExistingExternalSharing(SharingCapabilities sharingCapabilities)
        {
            return sharingCapabilities == SharingCapabilities.ExistingExternalUserSharingOnly;
        }

        public static bool IsAllowAnonymousSharing(SharingCapabilities sharingCapabilities)
        {
            return sharingCapabilities == SharingCapabilities.ExternalUserAndGuestSharing;
        }

        public static bool IsExistingExternalPrincipal(Principal principal)
        {
            return principal.Type == PrincipalType.ExtAadUser || principal.Type == PrincipalType.ExtSpUser;
        }

        public static bool IsAnonymousPrincipal(Principal principal)
        {
            return principal.Type == PrincipalType.FakeAnonymousPrincipal;
        }

        /// <summary>
        /// FakeEmailPrincipal principals pass only when AllowAnyExternalUserSharing is set;
        /// AllowExistingExternalUserSharing alone is not enough.
        /// </summary>
        private static bool IsRiskUnexistingExternalPrincipal(Principal principal, SiteCollectionExpertSettings settings)
        {
            return settings.ExternalPrincipalRiskSettings.AllowAnyExternalUserSharing && IsUnexistingExternalPrincipal(principal);
        }

        public static bool IsRiskAnonymousPrincipal(Principal principal, SiteCollectionExpertSettings settings)
        {
            return settings.AnonymousExpertRiskSettings.AllowAnonymousSharing && IsAnonymousPrincipal(principal);
        }

        /// <summary>
        /// Both Everyone and EveryoneExceptExternal count; a non-well-known principal returns false
        /// whatever its WellKnownType holds.
        /// </summary>
        public static bool IsEveryonePrincipal(Principal principal)
        {
            if (principal.Type == PrincipalType.WellKnownPrincipal)
            {
                if (principal.WellKnownType == WellKnownType.Everyone) return true;
                if (principal.WellKnownType == WellKnownType.EveryoneExceptExternal) return true;
            }

            return false;
        }

        public static bool IsAllUsersPrincipal(Principal principal)
        {
            if (principal.Type == PrincipalType.WellKnownPrincipal)
            {
                if (principal.WellKnownType == WellKnownType.AllWindowsUsers) return true;
                if (principal.WellKnownType == WellKnownType.AllMembershipUsers) return true;
            }

            return false;
        }

        public static bool IsAuthenticatedPrincipal(Principal principal)
        {
            return principal.Type == PrincipalType.WellKnownPrincipal && principal.WellKnownType == WellKnownType.AuthenticatedUsers;
        }

        public static bool IsGrantExternalPrincipal(Principal principal, bool grantEveryone, bool grantAllUsers)
        {
            // Narrower than IsEveryonePrincipal and IsAllUsersPrincipal: only Everyone (with
            // grantEveryone) and AllMembershipUsers (with grantAllUsers) match, so
            // EveryoneExceptExternal and AllWindowsUsers return false.
            var isGrantPrincipal = principal.Type == PrincipalType.WellKnownPrincipal && principal.WellKnownType == WellKnownType.Everyone;
            if (isGrantPrincipal && grantEveryone) 
                return true;
            return principal.Type == PrincipalType.WellKnownPrincipal && principal.WellKnownType == WellKnownType.AllMembershipUsers && grantAllUsers;
        }

        public static bool IsUnexistingExternalPrincipal(Principal principal)
        {
            return principal.Type == PrincipalType.FakeEmailPrincipal;
        }

        /// <summary>
        /// Both lists must accept the domain, so a domain allowed by the site collection but
        /// blocked by the tenant returns false.
        /// </summary>
        private static bool IsRiskExternalPrincipalEmail(string email, SiteCollectionExpertSettings settings)
        {
            if (!IsExternalPrincipalEmailBelongToDomain(settings.ExternalPrincipalRiskSettings.SiteCollectionSharingDomainLists, email))
                return false;

            if (!IsExternalPrincipalEmailBelongToDomain(settings.ExternalPrincipalRiskSettings.TenantSharingDomainLists, email))
                return false;

            return true;
        }

        /// <summary>
        /// None accepts any email, AllowList requires a match, and BlockList requires the absence
        /// of one, with matches compared case-insensitively in the current culture; an unrecognized
        /// mode returns false.
        /// </summary>
        private static bool IsExternalPrincipalEmailBelongToDomain(SharingDomainLists settings, string email)
        {
            switch (settings.RestrictionMode)
            {
                case SharingDomainRestrictionMode.None:
                    return true;
                case SharingDomainRestrictionMode.AllowList:
                    return settings.SharingDomainAllowList.Any(d => string.Equals(ExtractDomain(email), d, StringComparison.CurrentCultureIgnoreCase));
                case SharingDomainRestrictionMode.BlockList:
                    return !settings.SharingDomainBlockList.Any(d => string.Equals(ExtractDomain(email), d, StringComparison.CurrentCultureIgnoreCase));
            }
            return false;
        }

        private static string ExtractDomain(string email)
        {
            if (string.IsNullOrEmpty(email))
                return string.Empty;
            int split = email.LastIndexOf('@');
            return email.Substring(split + 1);
        }
    }
}
