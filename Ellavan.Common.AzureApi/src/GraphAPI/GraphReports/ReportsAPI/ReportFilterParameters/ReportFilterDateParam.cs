/*
 * Date filter term: converts the DateTime to UTC and formats it with ReportDateFormat, unquoted. A
 * DateTime of unspecified Kind is treated as local time during conversion.
 */
using System;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI.ReportFilterParameters
{
    internal class ReportFilterDateParam: GraphReportFilterParam
    {
        public ReportFilterDateParam(string paramName, DateTime value, ReportFilterParamOperator filterParamOperator)
            : base(paramName, filterParamOperator, HandleValue(value), false)
        {
        }

        private static string HandleValue(DateTime value)
        {
            return value.ToUniversalTime().ToString(StringConstants.ReportDateFormat);
        }
    }
}
