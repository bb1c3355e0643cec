/*
 * Holds the error message shown when the license usage request cannot be sent; the text is a
 * composite format string where {0} takes the error and {1} the address that must be reachable.
 */
namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models
{
    internal static class LicenseUsageSenderErrors
    {
        public const string UnableSendLicenseUsageRequestError = "Your license is out of compliance. \r\n" +
            "            Ellavan Auditor was unable to check your license online due to the following error:  {0}. \r\n" +
            "            Check your firewall settings to allow access to {1} or contact Ellavan Technical Support.";
    }
}
