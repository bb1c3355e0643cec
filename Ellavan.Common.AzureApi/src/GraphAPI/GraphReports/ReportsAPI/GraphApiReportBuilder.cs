/*
 * Contracts for building report URLs: a builder gathers filter params, each of which renders
 * itself as a URL string, and returns the final URL and its Graph API version.
 */
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    public interface IGraphAPIReportFilterParam
    {
        string GetName();
        string ToUrlString();
    }

    public interface IGraphAPIReportURLBuilder
    {
        string GetUrl();
        IGraphAPIReportURLBuilder AddFilterParam(IGraphAPIReportFilterParam filterParam);
        global::Ellavan.Common.AzureApi.Common.GraphApiVersion GetApiVersion();
    }

    public enum ReportFilterParamOperator
    {
        eq,
        ge,
        le,
        gt,
        lt
    }
}
