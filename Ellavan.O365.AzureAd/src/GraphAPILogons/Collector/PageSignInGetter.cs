/*
 * Fetches Microsoft Graph sign-in records between two times and converts them to
 * LogonEventRestricted items. Both constructors end with a connection, from which the factory
 * singleton builds the typed sign-in API. Each GetWholePage call builds a fresh URL with after and
 * before filters and queries that API through the same connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.GraphReports;
using Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.Models;
using Ellavan.O365.AzureAd.GraphApiLogons;
using Ellavan.O365.AzureAd.GraphApiLogons.Collector;
using Ellavan.O365.AzureAd.MsGraph.Converter;

namespace Ellavan.O365.AzureAd.GraphAPILogons.Collector
{
    internal class PageSignInGetter : IPagedLogonGetter
    {
        private readonly MsGraphApiConnection _conn;
        private readonly IGraphObjectsApi<MsGraphSignIn> _signInApi;

        // Lost from the tree (GraphApiLogonsWorkflowManager's form): the connection of the client
        // to the endpoint's Microsoft Graph, in the sign-ins API version.
        public PageSignInGetter(IAuthenticatedClient client, Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig, GraphApiVersion version)
            : this(new MsGraphApiConnection(client, apiEndpointConfig, version))
        {
        }

        public PageSignInGetter(MsGraphApiConnection conn)
        {
            this._conn = conn;
            _signInApi = GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphObjectsApi<MsGraphSignIn>(this._conn);
        }

        public bool GetWholePage(DateTime from, DateTime to, bool needLoadWholePage, out IEnumerable<LogonEventRestricted> result)
        {
            var urlBuilder = new MsGraphSignInReportURLBuilder();
            urlBuilder.AddSigningAfterParam(from);
            urlBuilder.AddSigningBeforeParam(to);

            // When the whole page is requested, the result is reported as complete without
            // checking anything further.
            if (needLoadWholePage)
            {
                var items = _signInApi.GetAll(this._conn, urlBuilder.GetUrl(), true);
                result = items.ConvertToLogonEventRestricted();
                return true;
            }
            else
            {
                // Otherwise a single request also returns a skip token. A null or empty token
                // yields true, meaning nothing remains in the range, while any token yields false,
                // meaning more results exist.
                var items = _signInApi.GetAll(this._conn, urlBuilder.GetUrl(), out string skipToken);
                result = items.ConvertToLogonEventRestricted();
                return string.IsNullOrEmpty(skipToken);
            }
        }
    }
}
