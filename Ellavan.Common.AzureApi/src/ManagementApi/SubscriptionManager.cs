using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.Common.AzureAd;
using AzureApi.Strings;

namespace Ellavan.Common.AzureApi.ManagementApi
{
	/// <summary>
	/// Provides functionality for managing webhook subscriptions.
	/// </summary>
	public class SubscriptionManager
	{
		SubscriptionHelper subscriber;

		/// <summary>
		/// Initializes a new instance of the <see cref="SubscriptionManager"/> class.
		/// </summary>
		/// <param name="connection">
		/// Provides authorized connection to Management API endpoint.
		/// </param>
		/// <param name="usePublisherIdentifier">When <c>true</c> subscription will be assigned to <see cref="NotificationReceivingHelper.PublisherIdentifier"/></param>
		public SubscriptionManager(IAuthenticatedClient connection, bool usePublisherIdentifier = true, ApiEndpointConfig apiEndpointConfig = null)
		{
			subscriber = new SubscriptionHelper(connection, usePublisherIdentifier, apiEndpointConfig);
		}

		/// <summary>
		/// Registers subscription of specified <paramref name="type"/>.
		/// </summary>
		/// <param name="type">The subscription type.</param>
		/// <returns>
		/// The registered active subscription of specified <paramref name="type"/>.
		/// </returns>
		public SubscriptionContext Register(SubscriptionType type)
		{
			// Register is idempotent: if an enabled subscription of this type already exists, it
			// is returned and no start request is sent.
			SubscriptionContext context;
			if (!IsActive(type, out context))
			{
				context = subscriber.StartSubscription(type, string.Empty, string.Empty);
				// Polls every 3000 ms for up to 300 seconds until the subscription is reported
				// enabled. The context returned is the one from the start call, not one read again
				// after the wait. A timeout is only traced, never thrown.
				WaitForSubscriptionStart(type, 300, 3000);
			}

			return context;
		}

		/// <summary>
		/// Blocks the calling thread. It stops when IsActive finds an enabled subscription or when
		/// the elapsed time reaches seconds. The check runs before each sleep, so at least one
		/// query happens even when seconds is zero.
		/// </summary>
		void WaitForSubscriptionStart(SubscriptionType type, int seconds, int pollInterval)
		{
			Trace.TraceInformation(AzureApiStrings.WaitForSubscriptionStart);
			DateTime start = DateTime.Now;
			SubscriptionContext context = null;
			while (context == null)
			{
				if (IsActive(type, out context))
				{
					Trace.TraceInformation(AzureApiStrings.SubscriptionStartWaitComplete);
					break;
				}

				if ((DateTime.Now - start).TotalSeconds >= seconds)
				{
					Trace.TraceInformation($"Cannot start subscription for {seconds} seconds; giving up the wait.");
					break;
				}

				Thread.Sleep(pollInterval);
			}

			Trace.TraceInformation(AzureApiStrings.WaitForSubscriptionStartStopped);
		}

		/// <summary>
		/// Returns true for the first listed subscription whose content type maps to type and whose
		/// status is "enabled", ignoring case. Subscriptions of this type in any other status are
		/// skipped. If none matches, activeSubscription stays null.
		/// </summary>
		bool IsActive(SubscriptionType type, out SubscriptionContext activeSubscription)
		{
			SubscriptionContext subscription = null;
			activeSubscription = null;

			foreach (SubscriptionContext context in subscriber.EnumSubscriptions())
			{
				subscription = context;
				if (SubscriptionTypeConverter.FromString(subscription.Subscription.ContentType) != type)
				{
					continue;
				}

				if (subscription.Subscription.Status.Equals("enabled", StringComparison.OrdinalIgnoreCase))
				{
					activeSubscription = subscription;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Unregisters subscription of specified <paramref name="type"/>.
		/// </summary>
		/// <param name="type">The subscription type.</param>
		/// <returns>
		/// <c>true</c> in case of success; <c>false</c> otherwise.
		/// </returns>
		public bool Unregister(SubscriptionType type)
		{
            if (IsActive(type, out var activeSubscription))
            {
                // Runs only when an enabled subscription exists. A disabled or absent one returns
                // false without sending any request.
                subscriber.StopSubscription(type);
                return true;
            }
			return false;
		}
	}
}
