// Stand-in for the original's hidden (obfuscated) strings: no string is decoded, each member
// returns its key's number as text.
namespace Ellavan.Common.Exchange
{
    internal static class QMsGraphApiConnection
    {
        public static string CannotCreateReportRequest => "1";
    }
}

namespace Ellavan.Common.AzureApi.Resources
{
    internal static class Messages
    {
        public static string AzureApiRetryException => "1";
        public static string AzureApiRetryStopWarn => "2";
        public static string AzureApiRetryUnknownException => "3";
    }
}
