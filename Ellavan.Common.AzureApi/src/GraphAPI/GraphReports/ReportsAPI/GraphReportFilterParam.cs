/*
 * One filter term for a report query string, written as name, operator and value joined by '+'
 * characters, as spaces are in an encoded query. The URL builders check GetName against their
 * allowed names before storing a term, and they call ToUrlString when building the URL.
 */
using System.Text;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    internal class GraphReportFilterParam : IGraphAPIReportFilterParam
    {
        private readonly string _paramName;
        private readonly string _paramValue;
        private readonly ReportFilterParamOperator _filterParamOperator;
        private readonly bool _isAddQuote;

        public GraphReportFilterParam(string paramName, ReportFilterParamOperator reportFilterParamOperator, string paramValue,
            bool isAddQuote)
        {
            _paramName = paramName;
            _paramValue = paramValue;
            _filterParamOperator = reportFilterParamOperator;
            _isAddQuote = isAddQuote;
        }

        public string GetName()
        {
            return _paramName;
        }

        /// <summary>
        /// Example: the name "userId", operator ge, value "abc" and quoting on give
        /// userId+ge+'abc'. Appending the enum writes its member name.
        /// </summary>
        public string ToUrlString()
        {
            var buffer = new StringBuilder(64);
            buffer.Append(_paramName);
            buffer.Append('+');
            buffer.Append(_filterParamOperator);
            buffer.Append('+');
            // Quotes wrap string values; date terms pass false and are written bare.
            if (_isAddQuote)
            {
                buffer.Append('\'');
            }
            buffer.Append(_paramValue);
            if (_isAddQuote)
            {
                buffer.Append('\'');
            }
            return buffer.ToString();
        }
    }
}
