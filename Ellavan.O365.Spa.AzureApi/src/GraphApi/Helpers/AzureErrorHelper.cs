// Written from its caller (GraphAPIAuthHelper), as 037's helper of the same name (internal there).
namespace Ellavan.O365.Spa.AzureApi.GraphApi.Helpers
{
    internal static class AzureErrorHelper
    {
        /// <summary>
        /// Azure AD error descriptions carry "Trace ID", "Correlation ID" and "Timestamp" lines after
        /// the message; only the message part is kept.
        /// </summary>
        public static string CleanupGraphAuthExceptionText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            int index = text.IndexOf("\nTrace ID", System.StringComparison.OrdinalIgnoreCase);
            if (index > 0 && text[index - 1] == '\r')
                index--;
            return (index >= 0 ? text.Substring(0, index) : text).Trim();
        }
    }
}
