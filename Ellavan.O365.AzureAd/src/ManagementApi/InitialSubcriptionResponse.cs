/*
 * Holds a subscription's content and a From/To time window. The constructor sets all three values,
 * and private setters leave no way to change them afterwards.
 */
using Ellavan.Common.AzureApi.ManagementApi;
using System;

namespace Ellavan.O365.AzureAd.ManagementApi
{
	public class InitialSubcriptionResponse
	{
		private SubscriptionContent _content;

		/// <summary>
		/// Backs From.
		/// </summary>
		private DateTime _productionStartTime;

		/// <summary>
		/// Backs To.
		/// </summary>
		private DateTime _productionEndTime;

		/// <summary>Gets or sets the subscription's content.</summary>
		public SubscriptionContent Content
		{
			get
			{
				return _content;
			}
			private set
			{
				_content = value;
			}
		}

		/// <summary>Gets or sets the "from" time.</summary>
		public DateTime From
		{
			get
			{
				return _productionStartTime;
			}
			private set
			{
				_productionStartTime = value;
			}
		}

		/// <summary>
		/// Gets the "to" time, the end of the window that starts at From.
		/// </summary>
		public DateTime To
		{
			get
			{
				return _productionEndTime;
			}
			private set
			{
				_productionEndTime = value;
			}
		}

		/// <summary>
		/// Nothing is checked: a null content or a From later than To is stored as given.
		/// </summary>
		public InitialSubcriptionResponse(SubscriptionContent content, DateTime from, DateTime to)
		{
			Content = content;
			From = from;
			To = to;
		}
	}
}
