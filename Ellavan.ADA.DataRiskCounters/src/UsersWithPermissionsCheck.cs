/*
 * Defines the report of users with permissions to sensitive files for a domain and container,
 * passing the account option to the base report as a single named parameter.
 */
using System.Collections.Generic;
using Ellavan.Common.StateInTimeUpload;

internal sealed class UsersWithPermissionsCheck : ReportBase
{
    private readonly AccountOptions _account;
    private List<NamedValue2> _parameters;

    public UsersWithPermissionsCheck(string domain, string container,
                                     AccountOptions account,
                                     ConfigurationLocator locator)
        : base(container, domain, SensitiveDataReportType.UsersWithPermissionsToSensitiveFiles, locator)
    {
        _account = account;
    }

    protected override IEnumerable<NamedValue2> Parameters
    {
        get
        {
            // The list is created on first read and reused afterwards.
            if (_parameters == null)
            {
                var parameter = new NamedValue2();
                parameter.SetName("UsersWithPermissions");
                // The option is passed as its integer value converted to text, so an option whose
                // value is 2 becomes "2".
                parameter.SetValue(((int)_account).ToString());
                _parameters = new List<NamedValue2>
                              {
                                  parameter
                              };
            }

            return _parameters;
        }
    }
}
