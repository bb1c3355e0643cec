/*
 * Decides whether a failed Azure call should stop being retried and how long to wait before the
 * next try; true means stop. Throttling and key-credential errors share one counter and use the
 * delay the matching handler returns. Web errors caused by an IOException, and timeouts, share a
 * network counter and use a fixed delay. Anything else stops at once. The counters are shared by
 * all callers under a lock, and Reset clears them.
 */
using System;
using System.Net;
using Common.Logging;
using Ellavan.O365.Spa.AzureApi.Helpers;
namespace Ellavan.O365.Spa.AzureApi;
public class AzureCloudErrorHandler : IErrorHandler
{
	protected readonly int throttlingErrorRetryMaxCount;

	protected readonly int networkErrorRetryMaxCount;

	protected readonly TimeSpan networkErrorDelay;

	protected int throttlingErrorRetryCount;

	protected int networkErrorRetryCount;

	protected DateTime throttlingErrorRetryNextTime = DateTime.MinValue;

	protected DateTime networkErrorRetryNextTime = DateTime.MinValue;

	protected ILog trace;

	private object syncRoot = new object();

	public AzureCloudErrorHandler(int throttlingErrorRetryMaxCount, int networkErrorRetryMaxCount, TimeSpan networkErrorDelay, ILog trace)
	{
		this.trace = trace;
		this.throttlingErrorRetryMaxCount = throttlingErrorRetryMaxCount;
		this.networkErrorRetryMaxCount = networkErrorRetryMaxCount;
		this.networkErrorDelay = networkErrorDelay;
	}

	public bool CheckError(Exception ex, out TimeSpan delay)
	{
		if (ex is WebException webException)
		{
			// Both handlers are created fresh on each call, so they keep no state between errors.
			AzureThrottlingHandler azureThrottlingHandler = new AzureThrottlingHandler(trace);
			if (azureThrottlingHandler.HandleWebException(webException, out delay))
			{
				return IsThrottlingRetryLimitExceeded(delay);
			}
			AzureKeyCredentialsErrorHandler azureKeyCredentialsErrorHandler = new AzureKeyCredentialsErrorHandler(trace);
			if (azureKeyCredentialsErrorHandler.HandleWebException(webException, out delay))
			{
				return IsThrottlingRetryLimitExceeded(delay);
			}
			// A WebException that neither handler claims and that has no IOException inside falls
			// past the timeout check and stops retrying.
			if (ex.InnerException is System.IO.IOException)
			{
				return IsNetworkRetryLimitExceeded(out delay);
			}
		}
		if (ex is TimeoutException)
		{
			return IsNetworkRetryLimitExceeded(out delay);
		}
		return StopRetrying(out delay);
	}

	private bool IsThrottlingRetryLimitExceeded(TimeSpan delay)
	{
		lock (syncRoot)
		{
			// The count only goes up once per delay window, so failures that arrive together, for
			// example from parallel requests, count once. With a maximum of 3, the fourth window
			// raises the count to 4 and returns true.
			if (throttlingErrorRetryNextTime < DateTime.UtcNow)
			{
				throttlingErrorRetryCount++;
				throttlingErrorRetryNextTime = DateTime.UtcNow + delay;
			}
			return throttlingErrorRetryCount > throttlingErrorRetryMaxCount;
		}
	}

	private bool IsNetworkRetryLimitExceeded(out TimeSpan delay)
	{
		lock (syncRoot)
		{
			delay = networkErrorDelay;
			if (networkErrorRetryNextTime < DateTime.UtcNow)
			{
				networkErrorRetryCount++;
				networkErrorRetryNextTime = DateTime.UtcNow + delay;
			}
			return networkErrorRetryCount > networkErrorRetryMaxCount;
		}
	}

	private bool StopRetrying(out TimeSpan delay)
	{
		delay = TimeSpan.Zero;
		return true;
	}

	public void Reset()
	{
		lock (syncRoot)
		{
			throttlingErrorRetryCount = 0;
			throttlingErrorRetryNextTime = DateTime.MinValue;
			networkErrorRetryCount = 0;
			networkErrorRetryNextTime = DateTime.MinValue;
		}
	}
}
