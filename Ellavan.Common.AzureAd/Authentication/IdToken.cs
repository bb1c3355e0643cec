// Written from its callers (ParseAuthResponse in 037 and 119): the claims of the ID token that a
// token reply may carry. Only the payload is read; the signature is not checked here.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

namespace Ellavan.Common.AzureAd.Authentication
{
    public class IdToken
    {
        public string TenantId { get; private set; }
        public string ObjectId { get; private set; }
        public string Subject { get; private set; }
        public string UPN { get; private set; }
        public string Email { get; private set; }
        public string GivenName { get; private set; }
        public string FamilyName { get; private set; }
        public string IdentityProvider { get; private set; }
        public string Issuer { get; private set; }

        /// <summary>
        /// Seconds until the user's password expires; 0 when the token does not say.
        /// </summary>
        public long PasswordExpiration { get; private set; }
        public string PasswordChangeUrl { get; private set; }

        /// <summary>
        /// Null for an empty token or one that is not a JWT with a JSON payload.
        /// </summary>
        public static IdToken Create(string idToken)
        {
            if (string.IsNullOrEmpty(idToken))
            {
                return null;
            }
            string[] parts = idToken.Split('.');
            if (parts.Length < 2)
            {
                return null;
            }
            Dictionary<string, object> claims;
            try
            {
                claims = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(DecodeSegment(parts[1]));
            }
            catch (Exception)
            {
                return null;
            }
            if (claims == null)
            {
                return null;
            }
            long passwordExpiration;
            long.TryParse(Claim(claims, "pwd_exp"), out passwordExpiration);
            return new IdToken
            {
                TenantId = Claim(claims, "tid"),
                ObjectId = Claim(claims, "oid"),
                Subject = Claim(claims, "sub"),
                UPN = Claim(claims, "upn"),
                Email = Claim(claims, "email"),
                GivenName = Claim(claims, "given_name"),
                FamilyName = Claim(claims, "family_name"),
                IdentityProvider = Claim(claims, "idp"),
                Issuer = Claim(claims, "iss"),
                PasswordExpiration = passwordExpiration,
                PasswordChangeUrl = Claim(claims, "pwd_url"),
            };
        }

        private static string Claim(Dictionary<string, object> claims, string name)
        {
            object value;
            return claims.TryGetValue(name, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// base64url without padding, as JWT segments are written.
        /// </summary>
        private static string DecodeSegment(string segment)
        {
            string base64 = segment.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
