/*
 * Obtains OAuth2 access tokens from an Azure AD token endpoint by HTTP POST. Each public GetToken
 * validates the tenant and builds a form-urlencoded body, with resource and client_id first and
 * then grant-specific parameters from AppendParameter. It passes the UTF-8 bytes and the token URI
 * to GetTokenInternal. SendRequest puts the tenant into the URI and uses RequestProcessingManager
 * with the settings' timeout and retry values; the JSON reply becomes an AuthResponse.
 * ParseAuthResponse turns that into an AuthResult with expiry and ID-token user details, or throws
 * GraphAPIAuthException.
 */
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureApi.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security;
using System.Text;

namespace Ellavan.Common.AzureApi.CloudAuthentification
{
    public class GraphAPIAuthentificator
    {
        /// <summary>
        /// Checked as a DNS host name before every token request, and substituted for the {0}
        /// placeholder in the token URI.
        /// </summary>
        private string _tenant;
        private readonly CloudConnectionSettings _settings;
        private readonly string _authEndpointBase;

        public GraphAPIAuthentificator(string tenant, string authEndpointBase = null, CloudConnectionSettings settings = null)
        {
            _tenant = tenant;
            // Without settings, a default CloudConnectionSettings supplies the timeout, retry and
            // keep-alive values.
            _settings = settings ?? new CloudConnectionSettings();
            // Null makes each grant fall back to a default authority constant; certificate
            // requests use a different constant from secret and password requests.
            _authEndpointBase = authEndpointBase;
        }

        /// <summary>
        /// Both timeout overloads chain to the main constructor with settings built from their
        /// timeouts; a null authEndpointBase still selects the default authorities.
        /// </summary>
        public GraphAPIAuthentificator(string tenant, TimeSpan timeout, string authEndpointBase)
            : this(tenant, authEndpointBase, new CloudConnectionSettings(timeout))
        {
        }

        public GraphAPIAuthentificator(string tenant, TimeSpan timeout, TimeSpan retryTimeout, string authEndpointBase)
            : this(tenant, authEndpointBase, new CloudConnectionSettings(timeout, retryTimeout))
        {
        }

        #region Properties

        private string AuthEndpointBase => _authEndpointBase;

        #endregion

        #region Methods

        /// <summary>
        /// Appends the token path to the authority, so authority A gives A/oauth2/token; a {0} left
        /// in A is replaced by the tenant later in SendRequest.
        /// </summary>
        private static string GetTokenUri(string authority)
        {
            return authority + "/oauth2/token";
        }

        /// <summary>
        /// Gets a token
        /// </summary>
        /// <param name="resource">Resource of the secured application</param>
        /// <param name="client_id">Client Id of the application</param>
        /// <param name="client_secret">Client Secret of the application</param>
        /// <returns>Authentication result</returns>
        public AuthResult GetToken(string resource, string client_id, SecureString client_secret)
        {
            // A null username makes RequestToken choose the client-credentials grant and send the
            // secret.
            return RequestToken(resource, client_id, client_secret, null);
        }

        /// <summary>
        /// Gets a token
        /// </summary>
        /// <param name="resource">Resource of the secured application</param>
        /// <param name="client_id">Client Id of the application</param>
        /// <param name="client_secret">Client Secret of the application</param>
        /// <returns>Authentication result</returns>
        public AuthResult GetToken(string resource, string client_id, string client_secret)
        {
            return RequestToken(resource, client_id, client_secret, null);
        }

        /// <summary>
        /// Gets a token
        /// </summary>
        /// <param name="resource">Resource of the secured application</param>
        /// <param name="client_id">Client Id of the application</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <returns>Authentication result</returns>
        public AuthResult GetToken(string resource, string client_id, string username, SecureString password)
        {
            // The password travels in the secret slot. If the username is null or empty,
            // RequestToken falls back to client credentials and sends the password as
            // client_secret.
            return RequestToken(resource, client_id, password, username);
        }

        /// <summary>
        /// Gets a token
        /// </summary>
        /// <param name="resource">Resource of the secured application</param>
        /// <param name="client_id">Client Id of the application</param>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <returns>Authentication result</returns>
        public AuthResult GetToken(string resource, string client_id, string username, string password)
        {
            return RequestToken(resource, client_id, password, username);
        }

        /// <summary>
        /// Gets a token
        /// </summary>
        /// <param name="tenant">Tenant of the application</param>
        /// <param name="resource">Resource of the secured application</param>
        /// <param name="client_id">Client Id of the application</param>
        /// <param name="certificate">Certificate used to sign the client assertion</param>
        /// <returns>Authentication result</returns>
        public AuthResult GetToken(string tenant, string resource, string client_id, ICertificate certificate)
        {
            // Validates the instance's _tenant, not the tenant argument; the argument only feeds
            // the client assertion.
            CheckBaseAddress();

            StringBuilder sb = GetTokenRequestContent(resource, client_id);

            var tokenUri = GetTokenUri(AuthEndpointBase ?? Constants.DefaultCertificateAuthority);
            string clientAssertion = JwtHelper.GetClientAssertion(tenant, client_id, certificate, tokenUri);

            AppendParameter(sb, Constants.OauthParameter.GrantType, Constants.GrantTypeClientCredentials, isEscaped: true);
            AppendParameter(sb, Constants.OauthParameter.ClientAssertionType, Constants.ClientAssertJwtBearer, isEscaped: true);
            // Added last and unescaped, so the assertion goes into the body exactly as JwtHelper
            // returned it.
            AppendParameter(sb, Constants.OauthParameter.ClientAssertion, clientAssertion, isEscaped: false);

            var authResult = GetTokenInternal(GetByteArray(sb), tokenUri);
            return authResult;
        }

        /// <summary>
        /// Gets a token
        /// </summary>
        /// <param name="resource">Resource of the secured application</param>
        /// <param name="client_id">Client Id of the application</param>
        /// <param name="client_secret">Client Secret of the application</param>
        /// <param name="username">username</param>
        /// <returns>Authentication result</returns>
        private AuthResult RequestToken(string resource, string client_id, object client_secret, string username)
        {
            // Runs before any body is built, so an invalid tenant fails without network traffic.
            CheckBaseAddress();

            StringBuilder sb = GetTokenRequestContent(resource, client_id);

            // The username alone picks the grant; client_secret may be a string or a SecureString
            // and is escaped either way.
            if (string.IsNullOrEmpty(username))
            {
                AppendParameter(sb, Constants.OauthParameter.GrantType, Constants.GrantTypeClientCredentials, isEscaped: true);
                AppendParameter(sb, Constants.OauthParameter.ClientSecret, client_secret, isEscaped: true);
            }
            else
            {
                AppendParameter(sb, Constants.OauthParameter.GrantType, Constants.GrantTypePassword, isEscaped: true);
                AppendParameter(sb, Constants.OauthParameter.Username, username, isEscaped: true);
                AppendParameter(sb, Constants.OauthParameter.Password, client_secret, isEscaped: true);
                // Only the password grant sends a scope parameter.
                AppendParameter(sb, Constants.OauthParameter.Scope, Constants.Scope, isEscaped: true);
            }

            var authResult = GetTokenInternal(GetByteArray(sb), GetTokenUri(AuthEndpointBase ?? Constants.DefaultAuthority));
            return authResult;
        }

        private void CheckBaseAddress()
        {
            // CheckHostName returns Dns only for a syntactically valid host name; null, empty, IP
            // addresses and strings with invalid characters give other values and throw here.
            if (Uri.CheckHostName(_tenant) != UriHostNameType.Dns)
            {
                string errorMessage  = AzureAPIResources.TenantNameIsNotInternetHostname;
                // The description is the tenant text, a dot, then the resource message.
                string description = $"{_tenant}.{AzureAPIResources.TenantNameIsNotInternetHostnameErrorDsiscription}";
                throw new GraphAPIAuthException(errorMessage, description);
            }
        }

        private WebResponse SendRequest(byte[] sb, string requestUriFormatString)
        {
            WebResponse response;
            // url is the format string with {0} replaced by _tenant; it is also the URL written to
            // the trace on failure.
            var url = AddBaseAddress(requestUriFormatString);
            try
            {
                // Only creates the request, with the settings' timeout, keep-alive and form
                // content type; the body is written by the branches below.
                var createRequestFunction = new Func<WebRequest>(() => CreateRequest(url, "POST"));

                var requestProcessingManager = new RequestProcessingManager(_settings.RetryCount, _settings.RetryTimeout);

                if (sb != null)
                {
                    // With recreation on, the lambda creates a new request and writes the whole
                    // body into it on each invocation, so a repeated invocation never reuses a
                    // request whose stream was already written.
                    if (_settings.RecreateRequestOnRetry)
                    {
                        response = requestProcessingManager.GetResponse(() =>
                        {
                            // Disposes the stream result before returning its request for sending.
                            using (var requestStreamResult = requestProcessingManager.GetRequestStream(createRequestFunction, _settings.TimeoutMilliseconds))
                            {
                                requestStreamResult.Stream.Write(sb, 0, sb.Length);
                                return requestStreamResult.CreatedRequest;
                            }
                        }, _settings.TimeoutMilliseconds);
                    }
                    else
                    {
                        // Otherwise one request is created and its body written once; the same
                        // request object, with its own timeout, goes to GetResponse.
                        var createdRequest = createRequestFunction();
                        using (Stream httpWebRequestStream = requestProcessingManager.GetRequestStream(createdRequest, createdRequest.Timeout))
                        {
                            httpWebRequestStream.Write(sb, 0, sb.Length);
                        }
                        response = requestProcessingManager.GetResponse(createdRequest, createdRequest.Timeout);
                    }
                }
                else
                {
                    // Without a body, either the factory or a single created request goes straight
                    // to GetResponse.
                    if (_settings.RecreateRequestOnRetry)
                    {
                        response = requestProcessingManager.GetResponse(createRequestFunction, _settings.TimeoutMilliseconds);
                    }
                    else
                    {
                        var createdRequest = createRequestFunction();
                        response = requestProcessingManager.GetResponse(createdRequest, createdRequest.Timeout);
                    }
                }
            }
            catch (WebException ex)
            {
                // Traces the URL with the exception and rethrows with a bare throw, so the
                // original stack trace is kept.
                WebHelper.TraceWebException($"Get URL: {url} Exception", ex);
                throw;
            }
            return response;
        }

        private AuthResult GetTokenInternal(byte[] content, string requestUriFormatString)
        {
            AuthResult result = null;
            // The response and its stream are disposed even if deserialization throws.
            using (WebResponse response = SendRequest(content, requestUriFormatString))
            {
                using (Stream stream = response.GetResponseStream())
                {
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(AuthResponse));
                    AuthResponse authResponse = (AuthResponse)dataContractJsonSerializer.ReadObject(stream);
                    // A null deserialization result leaves result null, so callers receive null
                    // rather than an exception.
                    if (authResponse != null)
                    {
                        result = ParseAuthResponse(authResponse);
                    }
                }
            }

           return result;
        }

        private WebRequest CreateRequest(string url, string method, byte[] content = null)
        {
            // WebRequest.Create picks the request type from the URL scheme; KeepAlive is set only
            // when that type is HttpWebRequest.
            WebRequest webRequest = WebRequest.Create(url);
            HttpWebRequest httpWebRequest = webRequest as HttpWebRequest;
            if (httpWebRequest != null)
            {
                httpWebRequest.KeepAlive = _settings.RequestKeepAlive;
            }
            webRequest.Timeout = _settings.TimeoutMilliseconds;
            webRequest.ContentType = Constants.ContentTypeApplicationFormUrlEncoded;
            webRequest.Method = method;

            if (content != null)
            {
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(content, 0, content.Length);
                }
            }

            return webRequest;
        }

        /// <summary>
        /// Percent-encodes the text and then turns %20 into +, the form-urlencoded space, so "a
        /// b&amp;c" becomes "a+b%26c"; null or empty is returned unchanged.
        /// </summary>
        private static string EscapeDataString(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            return Uri.EscapeDataString(message).Replace("%20", "+");
        }

        /// <summary>
        /// Reverses EscapeDataString: + becomes %20 before unescaping, so "a+b%26c" decodes to "a
        /// b&amp;c", and a literal plus must arrive as %2B.
        /// </summary>
        public static string UrlDecode(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            return Uri.UnescapeDataString(message.Replace("+", "%20"));
        }

        private static string EncodeSecureStringInUTF8(SecureString secureString)
        {
            string result = string.Empty;

            // Copies the secret into unmanaged UTF-16 memory, where character i is the 2-byte
            // value at offset i*2.
            IntPtr ptr = Marshal.SecureStringToCoTaskMemUnicode(secureString);

            for (int i = 0; i < secureString.Length; i++)
            {
                // Escapes one character at a time, which yields the UTF-8 percent form: é becomes
                // %C3%A9 and a space becomes +.
                result += EscapeDataString(new string((char)Marshal.ReadInt16(ptr, i * 2), 1));
            }

            // Zeroes the unmanaged copy before freeing it.
            Marshal.ZeroFreeCoTaskMemUnicode(ptr);

            return result;
        }

        private static byte[] GetByteArray(StringBuilder sb)
        {
            var utf8 = Encoding.UTF8;
            // After escaping, the body is ASCII except for values appended unescaped; UTF-8
            // encodes those unchanged.
            return utf8.GetBytes(sb.ToString());
        }

        private static StringBuilder GetTokenRequestContent(string resource, string client_id)
        {
            // Every body starts with resource then client_id; 512 is only the initial capacity,
            // and the builder grows beyond it.
            StringBuilder sb = new StringBuilder(512);
            AppendParameter(sb, Constants.OauthParameter.Resource, resource, isEscaped: true);
            AppendParameter(sb, Constants.OauthParameter.ClientId, client_id, isEscaped: true);
            return sb;
        }

        private static void AppendParameter(StringBuilder sb, string parameter, object value, bool isEscaped)
        {
            // An ampersand goes only between pairs, so the first parameter has none: resource=r,
            // then &client_id=c.
            if(sb.Length > 0)
            {
                sb.Append('&');
            }

            // Parameter names are always escaped; isEscaped governs only string values.
            sb.Append(EscapeDataString(parameter));
            sb.Append('=');

            if (value is string)
            {
                if (isEscaped)
                {
                    sb.Append(EscapeDataString((string)value).ToCharArray());
                }
                else
                {
                    sb.Append((string)value);
                }
            }
            else if (value is SecureString)
            {
                // SecureString values are always escaped, whatever isEscaped says.
                sb.Append(EncodeSecureStringInUTF8((SecureString)value).ToCharArray());
            }
            else
            {
                // Any other type, including a null value, lands here: the type name (nothing for
                // null) is traced and a generic Exception is thrown.
                string valueType = value?.GetType().ToString();
                Trace.TraceError(AzureAPIResources.AzureUnexpectedErrorTypeDescription + valueType);
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
        }

        internal static AuthResult ParseAuthResponse(AuthResponse authResponse)
        {
            AuthResult result;
            // A reply counts as success only when it carries an access token; the error fields are
            // read only otherwise.
            if (authResponse.AccessToken != null)
            {
                // ExpiresIn counts seconds from now, measured when the reply is parsed; 3600 gives
                // UtcNow plus one hour.
                DateTimeOffset expiresOn = DateTime.UtcNow + TimeSpan.FromSeconds(authResponse.ExpiresIn);
                result = new AuthResult(authResponse.TokenType, authResponse.AccessToken, authResponse.RefreshToken, expiresOn);
                // When IdToken.Create returns null, the result keeps only the token fields with no
                // tenant or user info.
                IdToken idToken = IdToken.Create(authResponse.IdToken);
                if (idToken != null)
                {
                    // if AAD did not return TenantId or UPN then check some other claims
                    string tenantId = idToken.TenantId;
                    string uniqueId = null;
                    string displayableId = null;
                    // The unique id prefers the object id and falls back to the subject; if both
                    // are empty it stays null.
                    if (!string.IsNullOrEmpty(idToken.ObjectId))
                    {
                        uniqueId = idToken.ObjectId;
                    }
                    else if (!string.IsNullOrEmpty(idToken.Subject))
                    {
                        uniqueId = idToken.Subject;
                    }

                    // The displayable id prefers the UPN over the email.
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
                    // The issuer stands in when no identity provider claim is present.
                    string identityProvider = idToken.IdentityProvider ?? idToken.Issuer;

                    DateTimeOffset? passwordExpiresOn = null;

                    // PasswordExpiration also counts seconds from now; zero or negative leaves no
                    // password expiry.
                    if (idToken.PasswordExpiration > 0)
                    {
                        passwordExpiresOn = DateTime.UtcNow + TimeSpan.FromSeconds(idToken.PasswordExpiration);
                    }

                    Uri passwordChangeUrl = null;
                    if (!string.IsNullOrEmpty(idToken.PasswordChangeUrl))
                    {
                        // new Uri throws UriFormatException when a non-empty value is not an
                        // absolute URI.
                        passwordChangeUrl = new Uri(idToken.PasswordChangeUrl);
                    }

                    result.UpdateTenantAndUserInfo(
                                tenantId,
                                authResponse.IdToken,
                                new AuthUserInfo
                                {
                                    UniqueId = uniqueId,
                                    DisplayableId = displayableId,
                                    GivenName = givenName,
                                    FamilyName = familyName,
                                    IdentityProvider = identityProvider,
                                    PasswordExpiresOn = passwordExpiresOn,
                                    PasswordChangeUrl = passwordChangeUrl
                                }
                            );
                }

                return result;
            }

            if (authResponse.Error != null)
            {
                // Carries the error code, plus the description cleaned by AzureErrorHelper.
                throw new GraphAPIAuthException(authResponse.Error, AzureErrorHelper.CleanupGraphAuthExceptionText(authResponse.ErrorDescription));
            }
            else
            {
                // A reply with neither a token nor an error code is reported as a network error.
                throw new GraphAPIAuthException(AzureAPIResources.NetworkError);
            }
        }

        private string AddBaseAddress(string url)
        {
            // string.Format replaces {0} with the tenant; a URL without the placeholder passes
            // through unchanged.
            return string.Format(url, _tenant);
        }


        #endregion
    }
}
