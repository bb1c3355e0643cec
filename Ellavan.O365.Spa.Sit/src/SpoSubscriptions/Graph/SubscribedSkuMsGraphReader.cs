/*
 * Lists the tenant's subscribed SKUs from Microsoft Graph through the Begin/End asynchronous
 * pattern. The constructor builds a Graph connection and a paging helper. The IAsyncResult
 * returned by BeginListSubscribedSkus must be passed to EndListSubscribedSkus to collect all
 * pages, or to Abort to cancel.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph.Model;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph
{
	public class SubscribedSkuMsGraphReader
	{
		protected readonly IGraphApiConnection gac;
		protected readonly ILog trace;
		protected readonly GraphObjectsHelper goh;

		public SubscribedSkuMsGraphReader(ICloudConnection conn, string msGraphUrl, ILog trace)
		{
			gac = new MsGraphApiConnection(conn, msGraphUrl);
			this.trace = trace;
			goh = new GraphObjectsHelper(trace);
		}

		public IAsyncResult BeginListSubscribedSkus(AsyncCallback cb, object state)
		{
			// A new SubscribedSku is created only to read its RelativePath, the endpoint whose
			// pages are fetched.
			return goh.BeginGetAllPages<SubscribedSku>(gac, new SubscribedSku().RelativePath, cb,
				state);
		}

		public ICollection<SubscribedSku> EndListSubscribedSkus(IAsyncResult iar)
		{
			return GraphObjectsHelper.EndGetAllPages<SubscribedSku>(gac, iar);
		}

		public void Abort(IAsyncResult iar)
		{
			GraphObjectsHelper.Abort(gac, iar);
		}
	}
}
