// Written from its one caller (SimpleRetryRequestExecutor): the string resource class of the request
// executor, whose .resx is not in the tree; its texts in their plainest form, from their names and
// the way they are formatted ({0} the request, {1} the try or the error, {2} the error).
namespace Ellavan.O365.Spa.Sit.Collect.RequestExecution
{
    internal static class Resource
    {
        internal static string SimpleRetryRequestExecutor_ExecuteRequest_TryFailed => "Request {0} failed on try {1}: {2}";
        internal static string SimpleRetryRequestExecutor_Exception => "Request {0} failed: {1}";
        internal static string WebException => "Web exception in ";
        internal static string Response_Headers => "Response headers:";
        internal static string Response_Content => "Response content:";
        internal static string NoHeaders => "(none)";
        internal static string Response_IsNull => "Response is null.";
    }
}
