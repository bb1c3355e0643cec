/*
 * Report for users with permissions to sensitive stale files or folders. It hands its names, a
 * fixed report kind and the locator to ReportBase, and it supplies the threshold as its single
 * named parameter.
 */
using System.Collections.Generic;

sealed class StaleSensitiveAccessReport : ReportBase
{
    private int threshold;
    private List<NamedValue2> parameters;

    public StaleSensitiveAccessReport(string containerName, string auxiliaryAppName, int threshold, ConfigurationLocator eventsAccounts)
        : base(auxiliaryAppName, containerName, SensitiveDataReportType.UsersWithPermissionsToSensitiveStaleFilesOrFolders, eventsAccounts)
    {
        this.threshold = threshold;
    }


    protected override IEnumerable<NamedValue2> GetParameters()
    {
        // Built once and then cached, so later calls return the same list; the threshold is boxed
        // into the parameter's object value.
        if (this.parameters == null)
        {
            var report = this;
            var list = new List<NamedValue2>();

            var parameter = new NamedValue2();
            parameter.SetName(ResourceStrings.GetString(761928697));
            parameter.SetValue(this.threshold);
            list.Add(parameter);

            report.parameters = list;
        }

        return this.parameters;
    }
}
