using EllaVan.ChangeReporterConfigurator;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    /// <summary>
    /// The licence type as the report writes it: the name of the licence counter's type.
    /// </summary>
    internal static class LicenseTypeConvertor
    {
        public static string ConvertTo(LicenseInfo.LicenseType type) => type.ToString();
    }
}
