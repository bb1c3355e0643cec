// Added: written from its caller (GraphAPIAuthentificator).
namespace Ellavan.Common.AzureApi.Helpers
{
    internal static class AzureErrorHelper
    {
        /// <summary>
        /// Azure AD error descriptions carry "Trace ID", "Correlation ID" and "Timestamp" lines after the
        /// message; only the message part is kept.
        /// </summary>
        public static string CleanupGraphAuthExceptionText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            int index = text.IndexOf("\r\nTrace ID", System.StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                index = text.IndexOf("\nTrace ID", System.StringComparison.OrdinalIgnoreCase);
            return (index >= 0 ? text.Substring(0, index) : text).Trim();
        }
    }
}
