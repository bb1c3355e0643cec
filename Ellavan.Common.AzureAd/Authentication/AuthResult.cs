// Written from its callers (037 GraphAPIAuthentificator/TokenCache, 119, 120): the token that a
// token request gave back.
using System;

namespace Ellavan.Common.AzureAd.Authentication
{
    public class AuthResult
    {
        public AuthResult(string tokenType, string accessToken, string refreshToken, DateTimeOffset expiresOn)
        {
            TokenType = tokenType;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresOn = expiresOn;
        }

        public string TokenType { get; private set; }

        public string AccessToken { get; private set; }

        public string RefreshToken { get; private set; }

        /// <summary>
        /// When the access token stops being valid.
        /// </summary>
        public DateTimeOffset ExpiresOn { get; private set; }

        public string TenantId { get; private set; }

        public string IdToken { get; private set; }

        public AuthUserInfo UserInfo { get; private set; }

        /// <summary>
        /// Adds what the ID token of the reply tells about the tenant and the signed-in user.
        /// </summary>
        public void UpdateTenantAndUserInfo(string tenantId, string idToken, AuthUserInfo userInfo)
        {
            TenantId = tenantId;
            IdToken = idToken;
            UserInfo = userInfo;
        }
    }
}
