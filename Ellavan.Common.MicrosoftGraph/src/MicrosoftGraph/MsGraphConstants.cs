// Written from their callers (MsGraphPaginator, BatcherPolicy, MsGraphServicePrincipalHelper):
// member names of Microsoft Graph JSON batch replies, HTTP status codes and well-known resource
// application ids.
namespace Ellavan.Common.MicrosoftGraph
{
    internal static class MsGraphConst
    {
        public const string ResponseNode = "headers";
        public const string RetryAfterOdataParameter = "Retry-After";
    }

    internal static class HttpStatusCodes
    {
        public const int Forbidden = 403;
        public const int TooManyRequests = 429;
        public const int ServiceUnavailable = 503;
    }

    internal static class O365
    {
        public const string Body = "body";
        public const string RetryAfterHeaderName = "Retry-After";
        public const string Code = "code";
        public const string messageResult = "message";
    }
}

namespace Ellavan.Common.MicrosoftGraph.Constants
{
    public static class MicrosoftGraphAppId
    {
        public const string Aad = "00000002-0000-0000-c000-000000000000";
        public const string Onedrive = "b4e74841-8e56-480b-be8b-910348b18b4c";
        public const string Exchange = "00000002-0000-0ff1-ce00-000000000000";
        public const string SharePoint = "00000003-0000-0ff1-ce00-000000000000";
        public const string MsGraph = "00000003-0000-0000-c000-000000000000";
    }
}
