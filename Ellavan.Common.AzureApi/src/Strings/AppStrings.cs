// Added: constants written from their callers. Values are Microsoft's public Office 365 Management
// Activity API / Azure AD names and standard formats; the names were shuffled by the original
// build, so each value follows the use (e.g. SubscriptionTypeConverter's case) rather than the name.
namespace AzureApi.Strings
{
    internal static class AppStrings
    {
        public const string MultipartContentType = "Audit.AzureActiveDirectory";
        public const string ContentTypeAuthentication = "Audit.Exchange";
        public const string ExchangeContentType = "Audit.SharePoint";
        public const string SharePointContentType = "Audit.General";

        public const string ActionContentType = "contentType=";
        public const string ActionStartTime = "startTime=";
        public const string ActionEndTime = "endTime=";
        public const string PublisherEquals = "PublisherIdentifier=";
        public const string QuestionPublisherEquals = "?";
        public const string AmpPublisherEquals = "&";

        public const string AuthorityType = "https://login.microsoftonline.com";
        public const string Authorization = "Authorization";
        public const string BearerWithWhitespace = "Bearer ";

        public const string GuidFormat = "D";
        public const string ZuluDateFormat = "yyyy-MM-ddTHH:mm:ss";
        public const string ZuluDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        public const string FailureToConvertToPulisherIdentifier = "Failed to add the publisher identifier to the url: {0}";
        public const string UnexpectedError = "Unexpected error: ";
    }

    internal static class AzureApiStrings
    {
        public const string WaitForSubscriptionStart = "Waiting for the subscription to start.";
        public const string SubscriptionStartWaitComplete = "The subscription has started.";
        public const string WaitForSubscriptionStartStopped = "Stopped waiting for the subscription to start.";
    }

    internal static class ApiPath
    {
        public const string SUBSCRIPTION = "subscriptions";
    }
}
