// The rest of CloudConnection, written from its callers (126 CollectHelper, CloudConnection.End):
// the constructor that builds its own token cache, and the start of a request.
using System;
using System.Net;
using Common.Logging;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.O365.Spa.AzureApi
{
	public partial class CloudConnection
	{
		public CloudConnection(CloudConnectionOptions cco, TokenRequestOptions tro, ILog logger)
			: this(cco, new TokenCache(tro, logger))
		{
		}

		/// <summary>
		/// With a request timeout the whole request (token, send and retries) runs under a
		/// TimeOutPolicy, which End and Abort recognise; otherwise it starts directly.
		/// </summary>
		private IAsyncResult BeginRequest(RequestInfo request, AsyncCallback callback, object state)
		{
			RequestOptions options = webRequestOptions ?? new RequestOptions();
			if (timeout <= TimeSpan.Zero)
			{
				return new RequestAsyncResult(this, request, options, callback, state);
			}
			var func = new AsyncFunc<WebResponse>(
				(cb, st) => new RequestAsyncResult(this, request, options, cb, st),
				AsyncResultBase<WebResponse>.End<RequestAsyncResult>,
				AsyncResultBase.Abort<RequestAsyncResult>);
			return new TimeOutPolicy<WebResponse>(func, timeout).BeginInvoke(callback, state);
		}
	}
}
