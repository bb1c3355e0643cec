/// <summary>
/// The overall number of sensitive files of a container: the upper bound that the sensitive-file
/// reports are measured against (ContainerTaskBuilder wraps it in a CachedSnapshotWrapper and pairs it
/// with SensitiveFilesAccessReport and SensitiveStaleFilesCheck). It carries no parameters.
/// </summary>
internal sealed class ConfigurationMessage : ReportBase
{
    public ConfigurationMessage(string label, string customerId, ConfigurationLocator locator)
        : base(customerId, label, SensitiveDataReportType.OverallNumberOfSensitiveFiles, locator)
    {
    }
}
