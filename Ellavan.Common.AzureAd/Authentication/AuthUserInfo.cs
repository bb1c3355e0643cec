// Written from its callers: the signed-in user as the ID token of a token reply describes it.
using System;

namespace Ellavan.Common.AzureAd.Authentication
{
    public class AuthUserInfo
    {
        public string UniqueId { get; set; }

        public string DisplayableId { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public string IdentityProvider { get; set; }

        public DateTimeOffset? PasswordExpiresOn { get; set; }

        public Uri PasswordChangeUrl { get; set; }
    }
}
