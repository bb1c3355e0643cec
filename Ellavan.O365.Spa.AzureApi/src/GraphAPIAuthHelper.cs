/*
 * Builds URL-encoded, UTF-8 form bodies for Azure AD token requests and turns token responses into
 * AuthResult objects. Both CreateAuthRequestBody overloads first check that the stored tenant is a
 * DNS host name. They then fill a name/value dictionary for one of three grants: client secret,
 * user password, or a JWT assertion signed with a certificate. ComposeRequestBody encodes that
 * dictionary, unpacking SecureString values character by character. ParseAuthResponse reads the
 * token endpoint's reply, copies user details from the ID token when there is one, and throws
 * GraphAPIAuthException on an error reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;
using Ellavan.O365.Spa.AzureApi.Properties;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;

namespace Ellavan.O365.Spa.AzureApi
{
    /// <summary>Utility class for helping plain HTTP request to Azure AD Graph API</summary>
    public class GraphAPIAuthHelper
    {
        /// <summary>
        /// Must be a DNS host name for either CreateAuthRequestBody overload to proceed; the
        /// certificate overload also passes it to JwtHelper.
        /// </summary>
        private string m_tenantId;
        protected ILog trace;
        private readonly string m_authEndpointTemplate;

        /// <summary>Constructs helper of Azure interaction</summary>
        /// <param name="tenantId">ID of tenant to be accesssed</param>
        /// <param name="authEndpointTemplate"></param>
        public GraphAPIAuthHelper(string tenantId, string authEndpointTemplate)
        {
            m_tenantId = tenantId;
            m_authEndpointTemplate = authEndpointTemplate;
        }

        /// <summary>Auth endpoint template</summary>
        public string AuthEndpointTemplate
        {
            get { return m_authEndpointTemplate; }
        }

        /// <summary>Creates request to for grant with client secret or user password</summary>
        /// <param name="resource">Azure resource to be accessed</param>
        /// <param name="client_id">Client Application Id</param>
        /// <param name="clientSecretOrPassword">The client secret is the registered secret key of the application in the Azure Active Directory tenanted</param>
        /// <param name="username">Username (for access as user)</param>
        /// <returns>String which should be POST'ed to Azure AD Token endpoint</returns>
        public byte[] CreateAuthRequestBody(string resource, string client_id, object clientSecretOrPassword, string username = null)
        {
            // A null, empty or IP-address tenant makes CheckHostName return something other than
            // Dns, so the error is thrown before any body is built.
            if (System.Uri.CheckHostName(m_tenantId) != UriHostNameType.Dns)
            {
                throw new GraphAPIAuthException("ERR_INTERNAL", "ERR_AZURE_TENANT_PARAMETER_INVALID: " + m_tenantId + ". Click to change tentant");
            }

            // Each key is added once; a repeated Add of the same key would throw.
            var nodes = new Dictionary<string, object>();
            nodes.Add("resource", resource);
            nodes.Add("client_id", client_id);

            // A null or empty username selects the client_credentials grant with the value sent as
            // client_secret. Any other username selects the password grant, whose openid scope
            // asks for the ID token that ParseAuthResponse reads for user info.
            if (string.IsNullOrEmpty(username))
            {
                nodes.Add("grant_type", "client_credentials");
                // The value must be a string or SecureString, otherwise ComposeRequestBody throws.
                nodes.Add("client_secret", clientSecretOrPassword);
            }
            else
            {
                nodes.Add("grant_type", "password");
                nodes.Add("username", username);
                nodes.Add("password", clientSecretOrPassword);
                nodes.Add("scope", "openid");
            }
            return ComposeRequestBody(nodes);
        }

        /// <summary>Creates request to for grant with JWT signed with client certificate</summary>
        /// <param name="resource">Azure resource to be accessed</param>
        /// <param name="client_id">Client Application Id</param>
        /// <param name="cert">Certificate</param>
        /// <returns>String which should be POST'ed to Azure AD Token endpoint</returns>
        public byte[] CreateAuthRequestBody(string resource, string client_id, ICertificate cert)
        {
            if (System.Uri.CheckHostName(m_tenantId) != UriHostNameType.Dns)
            {
                throw new GraphAPIAuthException("ERR_INTERNAL", "ERR_AZURE_TENANT_PARAMETER_INVALID: " + m_tenantId + ". Click to change tentant");
            }

            var nodes = new Dictionary<string, object>();
            nodes.Add("resource", resource);
            nodes.Add("client_id", client_id);

            var assertion = JwtHelper.GetClientAssertion(m_tenantId, client_id, cert, this.AuthEndpointTemplate);

            nodes.Add("grant_type", "client_credentials");
            // Standard OAuth JWT-bearer assertion type, which tells the token endpoint that
            // client_assertion carries the certificate-signed JWT.
            nodes.Add("client_assertion_type", "urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
            nodes.Add("client_assertion", assertion);

            return ComposeRequestBody(nodes);
        }

        /// <summary>
        /// Joins the entries as key=value pairs separated by '&amp;' and returns the UTF-8 bytes.
        /// For example, resource "r x" and client_id "c" give "resource=r+x&amp;client_id=c".
        /// </summary>
        private byte[] ComposeRequestBody(Dictionary<string, object> nodes)
        {
            var pair = new KeyValuePair<string, object>();
            var bodyComposer = new StringBuilder(512);
            foreach (var nvp in nodes)
            {
                pair = nvp;

                // The separator goes only before the second and later pairs, so there is no
                // leading '&'.
                if (bodyComposer.Length > 0)
                    bodyComposer.Append('&');

                bodyComposer.Append(EscapeDataString(pair.Key));
                bodyComposer.Append('=');
                // A null value fails both type tests and reaches the error branch. An empty string
                // yields "key=".
                if (pair.Value is string)
                    bodyComposer.Append(EscapeDataString((string)pair.Value).ToCharArray());
                else if (pair.Value is SecureString)
                    bodyComposer.Append(ConcetrSecureStringToString((SecureString)pair.Value).ToCharArray());
                else
                {
                    // Logs the value's type name, or "null reference", then throws a generic
                    // exception carrying the resource error text.
                    string type = (pair.Value?.GetType().ToString());
                    trace.Error("Unable to convert value of " + (type ?? "null reference"));
                    throw new System.Exception(AzureAPIResources.AzureUnexpectedError);
                }
            }

            return System.Text.Encoding.UTF8.GetBytes(bodyComposer.ToString());
        }

        private static string EscapeDataString(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            // Uri.EscapeDataString writes a space as %20; swapping it for '+' gives form encoding,
            // so "a b&c" becomes "a%20b%26c" and then "a+b%26c". Null or empty input is returned
            // unchanged.
            return Uri.EscapeDataString(str).Replace("%20", "+");
        }

        /// <summary>Decodes the URL encoded message</summary>
        /// <param name="message">message encoded in url</param>
        /// <returns>decoded message</returns>
        public static string UrlDecode(string message)
        {
            // Reverses EscapeDataString: '+' is turned back into %20 before unescaping, so
            // "a+b%26c" decodes to "a b&c".
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            return Uri.UnescapeDataString(message.Replace("+", "%20"));
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged UTF-16 buffer and reads one char at a time.
        /// Each char is escaped on its own, and the buffer is zeroed and freed after the loop.
        /// </summary>
        private static string ConcetrSecureStringToString(SecureString value)
        {
            string result = string.Empty;
            IntPtr insecureString = Marshal.SecureStringToCoTaskMemUnicode(value);
            // Length counts UTF-16 code units, each two bytes, hence the i * 2 byte offset into
            // the buffer.
            for (int i = 0; i < value.Length; ++i)
            {
                result += EscapeDataString(new string((char)Marshal.ReadInt16(insecureString, i * 2), 1));
            }
            Marshal.ZeroFreeCoTaskMemUnicode(insecureString);
            return result;
        }

        /// <summary>
        /// Handles three cases in order: an access token present yields an AuthResult; otherwise an
        /// error code throws with the cleaned description; otherwise "unknown_error" is thrown.
        /// </summary>
        internal static AuthResult ParseAuthResponse(AuthResponse authResp)
        {
            if (authResp.AccessToken != null)
            {
                // ExpiresIn is taken as seconds from now, so 3600 gives UtcNow plus one hour.
                // Converting from a UTC DateTime gives a zero offset.
                var expiresOn = (DateTimeOffset)((DateTime.UtcNow + TimeSpan.FromSeconds(authResp.ExpiresIn)));
                var authResult = new AuthResult(authResp.TokenType, authResp.AccessToken, authResp.RefreshToken, expiresOn);

                IdToken idToken = IdToken.Create(authResp.IdToken);
                // When no ID token is produced, the result keeps only the token data, with no
                // tenant or user info.
                if (idToken != null)
                {
                    string tenantId = idToken.TenantId;

                    string uniqueId = null;
                    string displayableId = null;

                    // The unique ID prefers ObjectId over Subject, and the displayable ID prefers
                    // UPN over Email; either stays null if both of its sources are empty.
                    if (!string.IsNullOrEmpty(idToken.ObjectId))
                    {
                        uniqueId = idToken.ObjectId;
                    }
                    else if (!string.IsNullOrEmpty(idToken.Subject))
                    {
                        uniqueId = idToken.Subject;
                    }

                    if (!string.IsNullOrEmpty(idToken.UPN))
                    {
                        displayableId = idToken.UPN;
                    }
                    else if (!string.IsNullOrEmpty(idToken.Email))
                    {
                        displayableId = idToken.Email;
                    }

                    string givenName = idToken.GivenName;
                    string familyName = idToken.FamilyName;
                    // Falls back to the token's issuer when no identity provider claim is present.
                    string identityProvider = (idToken.IdentityProvider ?? idToken.Issuer);

                    DateTimeOffset? pwdExpiresOn = null;
                    // Password expiry is seconds from now and is set only when positive; zero or a
                    // negative value leaves it null.
                    if (idToken.PasswordExpiration > 0)
                    {
                        pwdExpiresOn = (DateTimeOffset)((DateTime.UtcNow + TimeSpan.FromSeconds(idToken.PasswordExpiration)));
                    }

                    Uri pwdChangeUri = null;
                    if (!string.IsNullOrEmpty(idToken.PasswordChangeUrl))
                    {
                        // A value that is not an absolute URI makes the Uri constructor throw
                        // here.
                        pwdChangeUri = new Uri(idToken.PasswordChangeUrl);
                    }

                    authResult.UpdateTenantAndUserInfo(tenantId, authResp.IdToken, new AuthUserInfo()
                    {
                        UniqueId = uniqueId,
                        DisplayableId = displayableId,
                        GivenName = givenName,
                        FamilyName = familyName,
                        IdentityProvider = identityProvider,
                        PasswordExpiresOn = pwdExpiresOn,
                        PasswordChangeUrl = pwdChangeUri,
                    });
                }

                return authResult;
            }
            else if (authResp.Error != null)
            {
                throw new GraphAPIAuthException(authResp.Error, AzureErrorHelper.CleanupGraphAuthExceptionText(authResp.ErrorDescription));
            }
            // Reached when the response has neither an access token nor an error code.
            throw new GraphAPIAuthException("unknown_error");
        }
    }
}
