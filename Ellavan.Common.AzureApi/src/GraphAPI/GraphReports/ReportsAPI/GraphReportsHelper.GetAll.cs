// Added: lost from GraphReportsHelper; written from its caller (102's PageLogonGetter): reads a
// Graph report (such as the sign-ins) page by page through the connection, each page
// {"value":[...], "@odata.nextLink":"..."} read with ReadStream.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    public static partial class GraphReportsHelper
    {
        [DataContract]
        private class ReportPage<T>
        {
            [DataMember(Name = "value")]
            public List<T> Value { get; set; }

            [DataMember(Name = "@odata.nextLink")]
            public string NextLink { get; set; }
        }

        /// <summary>
        /// Reads every page of the report; each page is also handed to <paramref name="pageHandler"/>
        /// when one is given.
        /// </summary>
        public static IEnumerable<T> GetAll<T>(GraphApiConnection connection, IGraphAPIReportURLBuilder reportUrlBuilder, Action<IEnumerable<T>> pageHandler)
        {
            var result = new List<T>();
            string url = reportUrlBuilder.GetUrl();
            while (!string.IsNullOrEmpty(url))
            {
                var page = ReadPage<T>(connection, url);
                pageHandler?.Invoke(page.Value);
                result.AddRange(page.Value);
                url = page.NextLink;
            }

            return result;
        }

        /// <summary>
        /// Reads one page: the first one when <paramref name="pageLink"/> is empty, else the page it
        /// names. <paramref name="pageLink"/> is then the link of the next page, or null after the last.
        /// </summary>
        public static IEnumerable<T> GetAll<T>(GraphApiConnection connection, IGraphAPIReportURLBuilder reportUrlBuilder, ref string pageLink)
        {
            var page = ReadPage<T>(connection, string.IsNullOrEmpty(pageLink) ? reportUrlBuilder.GetUrl() : pageLink);
            pageLink = string.IsNullOrEmpty(page.NextLink) ? null : page.NextLink;
            return page.Value;
        }

        private static ReportPage<T> ReadPage<T>(GraphApiConnection connection, string url)
        {
            var page = ReadStream<ReportPage<T>>(connection.GetByUri(url)) ?? new ReportPage<T>();
            if (page.Value == null)
                page.Value = new List<T>();
            return page;
        }
    }
}
