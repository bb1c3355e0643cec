/*
 * Two fixed DcReportingOptions presets: both use the high trace level and keep warnings, and only
 * the regular one turns on smart error reporting.
 */
using Ellavan.ADA.Common.EventCollector;

namespace Ellavan.ADA.Workflow.Common
{
    public class EventCollectReportingOptionsFactory
    {
        public static DcReportingOptions GetOptions()
        {
            var options = new DcReportingOptions();
            {
                options.UseHighTraceLevel = true;
                options.SuppressWarnings = false;
                options.UseSmartErrorReporting = true;
            }
            return options;
        }

        public static DcReportingOptions GetSummaryCollectorOptions()
        {
            var options = new DcReportingOptions();
            {
                options.UseHighTraceLevel = true;
                options.SuppressWarnings = false;
                // The only field in which this preset differs from GetOptions.
                options.UseSmartErrorReporting = false;
            }
            return options;
        }
    }
}
