/*
 * Pieces for assembling sign-in report URLs: base paths, the $filter and $top parameter names,
 * separators, host names and the names of the fields a filter can test.
 */
namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    static class GraphReportsConstants
    {
        /// <summary>
        /// Two sign-in report bases: one under activities and one under auditLogs.
        /// </summary>
        public const string SignInReportBaseUrl = "activities/signinEvents";
        public const string AuditLogSignInReportBaseUrl = "auditLogs/signIns";
        public const string FilterParam = "$filter";
        public const string TopParam = "$top";
        public const string EqualSign = "=";
        public const string UrlParamPrefix = "?";
        public const string UrlParamSeparator = "&";
        public const string UrlFilterParamInternalSeparator = "+";
        public const string FilterParamAndExpr = "and";
        /// <summary>
        /// A single quote, the character OData wraps string literals in.
        /// </summary>
        public const string FilterParamValueChar = "'";
        /// <summary>
        /// Two host names, one for the reporting service and one for Azure AD Graph.
        /// </summary>
        public const string ReportingServiceWindowsAzureEndpoint = "reportingservice.activedirectory.windowsazure.com";
        public const string AzureAdGraphEndpoint = "graph.windows.net";

        /* Filter params */
        public const string SignInDateTimeFilterParamName = "signinDateTime";
        public const string CreatedDateTimeFilterParamName = "createdDateTime";
        public const string UserIdFilterParamName = "userId";
        public const string UserPrincipalNameFilterParamName = "userPrincipalName";
        public const string AppIdFilterParamName = "appId";
        public const string AppDisplayNameFilterParamName = "appDisplayName";
        public const string LoginStatusFIlterParamName = "loginStatus";
    }
}
