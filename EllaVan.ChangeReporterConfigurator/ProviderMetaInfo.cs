// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its caller (156
// NodeReportFolder): what the console knows about a provider besides its interfaces, and the names of
// its views.
namespace EllaVan.ChangeReporterConfigurator
{
    public class MetaProviderInfo
    {
        /// <summary>The name under which the provider's settings are kept (its provider name).</summary>
        public string RegistryName { get; set; }
    }

    public static class ProviderMetaInfoAccessor
    {
        public static MetaProviderInfo MetaProviderInfo(ProviderReference providerReference)
        {
            return new MetaProviderInfo { RegistryName = providerReference.ProviderName };
        }
    }

    public static class Constants
    {
        /// <summary>The name of a report folder's view.</summary>
        public const string DisplayViewName = "Reports";
    }
}
