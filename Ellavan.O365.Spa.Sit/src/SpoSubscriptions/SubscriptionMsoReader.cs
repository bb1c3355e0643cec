/*
 * Provides the Mso source of subscription records, with the same Begin/End/Abort shape as the
 * other readers. Both constructors only store the connection options, two URLs and a token cache,
 * which is either built from token request options or supplied by the caller.
 * BeginListSubscriptions creates a YR iterator holding these settings; EndListSubscriptions and
 * Abort take its IAsyncResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.O365.Spa.AzureApi.Provisioning.Models;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.O365.Spa.AzureApi.Provisioning;
using Common.Logging;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions
{
	public class SubscriptionMsoReader : AsyncObjectBase<ICollection<Subscription>>
	{
		private readonly TokenCache tc;
		private readonly CloudConnectionOptions cco;
		private readonly string outlookBaseUrl;
		private readonly string graphApiBaseUrl;

		public SubscriptionMsoReader(CloudConnectionOptions cco, TokenRequestOptions tro, string msGraphUrl,
			string serviceEndpointsDomain, ILog logger)
		{
			this.tc = new TokenCache(tro, logger);
			this.cco = cco;
			// The Graph URL argument is kept as outlookBaseUrl and the service endpoints domain as
			// graphApiBaseUrl, and YR receives them in that order.
			outlookBaseUrl = msGraphUrl;
			graphApiBaseUrl = serviceEndpointsDomain;
		}

		/// <summary>
		/// Takes the caller's token cache, which is how SubscriptionInfoReader shares its cache.
		/// </summary>
		public SubscriptionMsoReader(CloudConnectionOptions cco, TokenCache tc, string msGraphUrl, string serviceEndpointsDomain)
		{
			this.tc = tc;
			this.cco = cco;
			outlookBaseUrl = msGraphUrl;
			graphApiBaseUrl = serviceEndpointsDomain;
		}

		public IAsyncResult BeginListSubscriptions(AsyncCallback cb, object state)
		{
			return new YR(tc, cco, outlookBaseUrl, graphApiBaseUrl, cb, state);
		}

		public ICollection<Subscription> EndListSubscriptions(IAsyncResult iar)
		{
			return End<YR>(iar);
		}

		public void Abort(IAsyncResult iar)
		{
			Abort<YR>(iar);
		}

		#region YR class

		private sealed class YR : AsyncYieldResult<ICollection<Subscription>>
		{
			readonly TokenCache tc;
			readonly CloudConnectionOptions cco;
			readonly string outlookBaseUrl;
			readonly string graphApiBaseUrl;

			public YR(TokenCache tc, CloudConnectionOptions cco, string outlookBaseUrl, string graphApiBaseUrl,
				AsyncCallback cb, object ct) : base(cb, ct)
			{
				this.tc = tc;
				this.cco = cco;
				this.outlookBaseUrl = outlookBaseUrl;
				this.graphApiBaseUrl = graphApiBaseUrl;
				Init();
			}

			protected override IEnumerable<object> CreateEnum()
			{
				yield break;
			}
		}

		#endregion YR class

		/// <summary>
		/// Wraps a fixed token string and hands it back unchanged as the bearer header.
		/// </summary>
		private sealed class BearerHeaderProvider : IBearerHeaderProvider
		{
			private readonly string token;

			public BearerHeaderProvider(string token)
			{
				this.token = token;
			}

			public string GetBearerHeader() { return token; }
		}
	}
}
