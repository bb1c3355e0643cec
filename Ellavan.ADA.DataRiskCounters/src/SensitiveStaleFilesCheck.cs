/*
 * Defines the stale sensitive-files report for a domain and container, passing the base report a
 * single parameter that holds the hour count.
 */
using System.Collections.Generic;

internal sealed class SensitiveStaleFilesCheck : ReportBase
{
    private readonly int _hours;
    private List<NamedValue2> _parameters;

    public SensitiveStaleFilesCheck(string domain, string container, int hours, ConfigurationLocator locator)
        : base(container, domain, SensitiveDataReportType.SensitiveStaleFiles, locator)
    {
        _hours = hours;
    }

    protected override IEnumerable<NamedValue2> Parameters
    {
        get
        {
            // The list is built on first read and reused afterwards, so every read returns the
            // same list.
            if (_parameters == null)
            {
                var parameter = new NamedValue2();
                parameter.SetName(ResourceStrings.GetString(761928697));
                // The hour count is stored as an int, not converted to text.
                parameter.SetValue(_hours);
                _parameters = new List<NamedValue2>
                              {
                                  parameter
                              };
            }

            return _parameters;
        }
    }
}
