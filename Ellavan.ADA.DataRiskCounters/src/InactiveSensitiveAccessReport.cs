/*
 * Report for inactive users with permissions to sensitive files. It passes its names, a fixed
 * report kind and the locator to ReportBase, and it exposes the threshold as its one named
 * parameter.
 */
using System.Collections.Generic;

sealed class InactiveSensitiveAccessReport : ReportBase
{
    int threshold;

    List<NamedValue2> parameters;

    public InactiveSensitiveAccessReport(string containerName, string auxiliaryAppName, int threshold, ConfigurationLocator eventsAccounts)
        : base(auxiliaryAppName, containerName, SensitiveDataReportType.InactiveUsersWithPermissionsToSensitiveFiles, eventsAccounts)
    {
        this.threshold = threshold;
    }

    protected override IEnumerable<NamedValue2> GetParameters()
    {
        // Built on the first call and cached, so every later call returns the same list, which
        // holds the threshold boxed as an object.
        if (this.parameters == null)
        {
            var report = this;
            var list = new List<NamedValue2>();

            var parameter = new NamedValue2();
            parameter.SetName(ResourceStrings.GetString(761927934));
            parameter.SetValue(this.threshold);
            list.Add(parameter);

            report.parameters = list;
        }

        return this.parameters;
    }
}
