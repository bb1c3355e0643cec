/// <summary>
/// The overall number of users of a container: the upper bound of the stale-access report
/// (ContainerTaskBuilder pairs it with StaleSensitiveAccessReport through FallbackDataSource). It
/// carries no parameters.
/// </summary>
internal sealed class AlertMessage : ReportBase
{
    public AlertMessage(string label, string customerId, ConfigurationLocator locator)
        : base(customerId, label, SensitiveDataReportType.OverallNumberOfUsers, locator)
    {
    }
}
