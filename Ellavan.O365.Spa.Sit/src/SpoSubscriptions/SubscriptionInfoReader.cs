/*
 * Reads tenant subscription data asynchronously from up to two sources and combines it into one
 * SubscriptionInfo. DoBeginListSubscriptions creates a reader for each source flag that is set.
 * The nested YR iterator then runs the Mso read first and the Graph read second, each through its
 * own Begin/End pair, before storing the result and completing. Callers pair
 * BeginListSubscriptions with EndListSubscriptions or Abort, using the same IAsyncResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Common.Logging;

using Ellavan.O365.Spa.AzureApi;
using Ellavan.Common.SitLib.AsyncUtil;
using Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions
{
	public class SubscriptionInfoReader : AsyncObjectBase<SubscriptionInfo>
	{
		private readonly TokenCache tc;
		private readonly CloudConnectionOptions cco;
		private readonly global::Common.Logging.ILog tr;
		/* for SubscribedSkyReader: */
		private readonly string tenantId = null;
		private readonly string azureGraphUrl;
		private readonly string serviceEndpointsDomain;

		public SubscriptionInfoReader(CloudConnectionOptions cco, TokenRequestOptions tro, string azGraphUrl,
			string serviceEndpointsDomain, ILog logger)
		{
			// This token cache is passed to every reader this instance creates, so their
			// connections draw on one cache.
			this.tc = new TokenCache(tro, logger);
			this.cco = cco;
			this.azureGraphUrl = azGraphUrl;
			this.serviceEndpointsDomain = serviceEndpointsDomain;
			this.tr = logger;
		}

		public IAsyncResult BeginListSubscriptions(AsyncCallback cb, object state)
		{
			// Only the Mso flag is requested, so no Graph reader is created and MsGraphPart of the
			// result stays null.
			return DoBeginListSubscriptions(SubscriptionInfoSource.Mso,
				cb, state);
		}

		private IAsyncResult DoBeginListSubscriptions(SubscriptionInfoSource source,
			AsyncCallback cb, object state)
		{
			SubscribedSkuMsGraphReader msGraphReader = null;
			// Flags are tested bitwise, so a combined source value would create both readers.
			if ((source & SubscriptionInfoSource.MsGraph) != 0)
				msGraphReader = new SubscribedSkuMsGraphReader(new CloudConnection(cco, tc),
					tenantId, tr);

			SubscriptionMsoReader msoReader = null;
			if ((source & SubscriptionInfoSource.Mso) != 0)
				msoReader = new SubscriptionMsoReader(cco, tc, azureGraphUrl, serviceEndpointsDomain);

			return new YR(msoReader, msGraphReader, cb, state);
		}

		public SubscriptionInfo EndListSubscriptions(IAsyncResult iar)
		{
			return End<YR>(iar);
		}

		public void Abort(IAsyncResult iar)
		{
			Abort<YR>(iar);
		}

		#region YR class

		private sealed class YR : AsyncYieldResult<SubscriptionInfo>
		{
			private readonly SubscriptionMsoReader msoReader;
			private readonly SubscribedSkuMsGraphReader msGraphReader;

			public YR(SubscriptionMsoReader msoReader, SubscribedSkuMsGraphReader msGraphReader,
				AsyncCallback cb, object ct) : base(cb, ct)
			{
				this.msoReader = msoReader;
				this.msGraphReader = msGraphReader;
				Init();
			}

			protected override IEnumerable<object> CreateEnum()
			{
				ICollection<Ellavan.O365.Spa.AzureApi.Provisioning.Models.Subscription> msoPart = null;
				ICollection<Graph.Model.SubscribedSku> graphPart = null;
				IAsyncResult iar;

				#region Mso part

				if (msoReader != null)
				{
					// If WaitRequired reports that the call must be waited on, the iterator yields
					// and resumes later, with the reader's Abort registered so that an abort can
					// reach the pending call. End is called only after that.
					iar = msoReader.BeginListSubscriptions(OnAsyncEnd, null);
					if (WaitRequired(msoReader.Abort, iar))
						yield return null;
					msoPart = msoReader.EndListSubscriptions(iar);
				}

				#endregion Msp part

				#region MS Graph part

				if (msGraphReader != null)
				{
					iar = msGraphReader.BeginListSubscribedSkus(OnAsyncEnd, null);
					if (WaitRequired(msGraphReader.Abort, iar))
						yield return null;
					graphPart = msGraphReader.EndListSubscribedSkus(iar);
				}

				#endregion Ms Graph part

				// Result is set before OnComplete is signalled, so completion carries the combined
				// data.
				Result = new SubscriptionInfo(graphPart, msoPart);
				OnComplete();
		        yield return null;
			}
		}

		#endregion YR class

	}
}
