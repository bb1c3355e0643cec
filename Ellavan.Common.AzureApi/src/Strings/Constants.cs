// Added: constants written from their callers; values are Microsoft's public Graph / login URL
// paths, OAuth 2.0 parameter names and grant types.
namespace Ellavan.Common.AzureApi
{
    internal static class Constants
    {
        public const string DefaultAuthority = "https://login.microsoftonline.com/common";
        public const string DefaultCertificateAuthority = "https://login.microsoftonline.com/common";
        public const string GrantTypeClientCredentials = "client_credentials";
        public const string GrantTypePassword = "password";
        public const string ClientAssertJwtBearer = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
        public const string ContentTypeApplicationFormUrlEncoded = "application/x-www-form-urlencoded";
        public const string Scope = "openid";

        internal static class OauthParameter
        {
            public const string GrantType = "grant_type";
            public const string ClientId = "client_id";
            public const string ClientSecret = "client_secret";
            public const string ClientAssertion = "client_assertion";
            public const string ClientAssertionType = "client_assertion_type";
            public const string Resource = "resource";
            public const string Username = "username";
            public const string Password = "password";
            public const string Scope = "scope";
        }
    }

    internal static class StringConstants
    {
        public const string GraphApi = "graph.microsoft.com";
        public const string QueryElipsePostfix = "?api-version=";
        public const string ApiVersion = "api-version";
        public const string DefaultApiVersion = "1.6";
        public const string QuestionMark = "?";
        public const string Ampersand = "&";
        public const string Filter = "$filter";
        public const string And = "and";
        public const string FilterParamCreatedDateTime = "createdDateTime";
        public const string FilterParamSignInDateTime = "signInDateTime";
        public const string ReportDateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        public const string HttpsGraphMicrosoftcomBeta = "https://graph.microsoft.com/beta";
        public const string HttpsGraphMicrosoftcomAuditLogsSignIns = "https://graph.microsoft.com/beta/auditLogs/signIns";
        public const string HttpsGraphMicrosoftcomV1AuditLogssignins = "https://graph.microsoft.com/v1.0/auditLogs/signIns";
    }

    internal static class Consts
    {
        public const string MsGraphUrlFormat = "v1.0";
        public const string MsGraphBetaUrlFormat = "beta";
        public const string AzureAdGraphUrlFormat = "1.6";
        public const string ApplicationsPath = "applications";
        public const string AzureAdAuthenticationEndpoint = "https://login.microsoftonline.com";

        internal static class GraphObjectTypes
        {
            public const string APPLICATIONOBJECT_TYPE = "Application";
        }
    }

    internal static class AzureAdAuthenticationSettings
    {
        /// <summary>The well-known public client id of Microsoft's Azure PowerShell client.</summary>
        public const string DefaultClientId = "1950a258-227b-4e31-a9cf-717495945fc2";
    }

    /// <summary>Markers BaseAuthorizationProvider.ExtractResource cuts the resource at ("https://host.microsoft.com/...").</summary>
    internal static class _OfficeConstParams
    {
        public const string COMMA = ".com";
        public const string DOT = "/";
    }
}
