/*
 * Implements IPagedLogonGetter over a Graph API connection by building a sign-in report URL
 * bounded by end (before) and start (after), then fetching through GraphReportsHelper.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    internal class PageLogonGetter : IPagedLogonGetter
    {
        private GraphApiConnection connection;

        public PageLogonGetter(GraphApiConnection connection) => this.connection = connection;

        public bool GetWholePage(
          DateTime start,
          DateTime end,
          bool getAllPages,
          out System.Collections.Generic.IEnumerable<LogonEventRestricted> logons)
        {
            SignInReportURLBuilder reportUrlBuilder = new SignInReportURLBuilder();
            reportUrlBuilder.AddSigningBeforeParam(end);
            reportUrlBuilder.AddSigningAfterParam(start);
            var logonsSuccess = false;
            // With getAllPages the result is reported as success unconditionally. Without it, a
            // single call passes pageLink by reference.
            if (getAllPages)
            {
                logons = GraphReportsHelper.GetAll<LogonEventRestricted>(this.connection, (IGraphAPIReportURLBuilder)reportUrlBuilder, (Action<System.Collections.Generic.IEnumerable<LogonEventRestricted>>)null);
                logonsSuccess = true;
            }
            else
            {
                string pageLink = null;
                logons = GraphReportsHelper.GetAll<LogonEventRestricted>(this.connection, (IGraphAPIReportURLBuilder)reportUrlBuilder, ref pageLink);
                // Success here means no next-page link came back, that is, the returned link is
                // null or empty.
                logonsSuccess = string.IsNullOrEmpty(pageLink);
            }
            return logonsSuccess;
        }
    }
}
