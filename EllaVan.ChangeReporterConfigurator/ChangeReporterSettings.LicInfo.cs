// Part of EllaVan.ChangeReporterConfigurator, written from its caller (027 SessionImporterController): the
// console's licence flag under which a provider's reporting database settings are kept, and the names of
// the repository's folders.
namespace EllaVan.ChangeReporterConfigurator
{
    public partial class ChangeReporterSettings
    {
        public LicInfo LicInfo { get; set; } = new LicInfo();
    }

    public class LicInfo
    {
        /// <summary>The registry key under the provider's one that holds its database settings in a trial; empty for a full licence.</summary>
        public string TrialPeriodFlag { get; set; } = string.Empty;
    }

    public static class ZipFolders
    {
        /// <summary>The repository's folder of the AD snapshots.</summary>
        public const string Snapshots = "Snapshots";
    }
}
