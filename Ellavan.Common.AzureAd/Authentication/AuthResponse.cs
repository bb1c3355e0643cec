// Written from its callers: the JSON reply of the OAuth2 token endpoint, read with
// DataContractJsonSerializer (member names as the endpoint sends them).
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureAd.Authentication
{
    [DataContract]
    public class AuthResponse
    {
        [DataMember(Name = "token_type", IsRequired = false)]
        public string TokenType { get; set; }

        [DataMember(Name = "access_token", IsRequired = false)]
        public string AccessToken { get; set; }

        [DataMember(Name = "refresh_token", IsRequired = false)]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds from now until the access token expires.
        /// </summary>
        [DataMember(Name = "expires_in", IsRequired = false)]
        public long ExpiresIn { get; set; }

        [DataMember(Name = "id_token", IsRequired = false)]
        public string IdToken { get; set; }

        [DataMember(Name = "error", IsRequired = false)]
        public string Error { get; set; }

        [DataMember(Name = "error_description", IsRequired = false)]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// The numbers of the errors (119 AzureKeyCredentialsErrorHandler compares them as text).
        /// </summary>
        [DataMember(Name = "error_codes", IsRequired = false)]
        public string[] ErrorCodes { get; set; }
    }
}
