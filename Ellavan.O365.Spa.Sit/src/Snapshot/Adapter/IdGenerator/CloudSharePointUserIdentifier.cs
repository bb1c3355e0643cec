using System;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator
{
    /// <summary>
    /// There is no information what claim type to be used,
    /// to identify SP User and Guest Users from logins
    /// https://techcommunity.microsoft.com/t5/sharepoint-developer/what-do-claims-prefix-values-mean/m-p/377324
    /// </summary>
    internal static class CloudSharePointUserIdentifier
    {
        /// <summary>
        /// True when the login name has the guest or site-user claim shape; a null login name is
        /// never either.
        /// </summary>
        public static bool IsGuestOrSpUser(this Principal principal)
        {
            if (principal.LoginName == null)
                return false;
            // Splitting on '|' yields three parts for a guest login and for a site user, as
            // the checks below expect.
            var loginNameParts = principal.LoginName.Split('|');
            return IsGuestUser(loginNameParts) || IsSpUser(loginNameParts);
        }

        private static bool IsGuestUser(string[] loginNameParts)
        {
            return loginNameParts.Length == 3
                   && loginNameParts[0] == "i:0#.f"
                   && loginNameParts[2].StartsWith("live.com#");
        }

        private static bool IsSpUser(string[] loginNameParts)
        {
            // The login must begin with the "c:0o.c|federateddirectoryclaimprovider|" prefix.
            return loginNameParts.Length >= 3
                   && loginNameParts[0] == "c:0o.c"
                   && loginNameParts[1] == "federateddirectoryclaimprovider";
        }
    }
}
