using System;
using System.Net;
using System.IO;
using Ellavan.Common.AzureApi.Helpers;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.AzureApi
{

	/// <summary>
	/// Performs retry policy and throttling for handling requests
	/// </summary>
	public class RequestProcessingManager
	{
		//field indicated how many retry retries will be performed if request has exception
		private readonly int retryCount;
		//field indicated how long execution thread freaze between retry attepmts
		private readonly TimeSpan retryTimeout;

		public static readonly TimeSpan DefaultRetryTimeout = CloudConnectionSettings.DefaultRetryTimeout;
		public const int DefaultRetryCount = 3;

		public RequestProcessingManager(int retryCount = RequestProcessingManager.DefaultRetryCount, TimeSpan? retryTimeout = null)
		{
			this.retryCount = retryCount;
			this.retryTimeout = retryTimeout ?? RequestProcessingManager.DefaultRetryTimeout;
		}

		/// <summary>
		/// Get request.
		/// </summary>
		/// <param name="requestGetter">Function for getting request</param>
		/// <returns>Constructed request</returns>
		public RequestStreamResult GetRequestStream(Func<WebRequest> requestGetter, int requestTimeout)
		{
			// Assigned inside the lambda so that it always holds the request from the last
			// attempt, which is the one whose stream is returned.
			WebRequest createdRequest = null;
			// The getter runs again on every attempt, so each retry gets a new request instead of
			// reusing one that already failed.
			Func<Stream> retryExecutionPolicyFunc = () =>
			{ createdRequest = requestGetter(); return createdRequest.GetRequestStream(); };

			Stream resultStream = this.GetRequestStream(retryExecutionPolicyFunc, requestTimeout);

			// The stream is not disposed by the result (false), so the caller owns it and must
			// close it.
			return new RequestStreamResult(createdRequest, resultStream, false);

		}

		/// <summary>
		/// Get stream from request 
		/// </summary>
		/// <param name="request"><see cref="WebRequest"/></param>
		/// <returns></returns>
		public Stream GetRequestStream(WebRequest request, int requestTimeout)
		{
			// Unlike the getter overload, every retry here calls the same request instance.
			Func<Stream> retryExecutionPolicyFunc = () => request.GetRequestStream();

			return GetRequestStream(retryExecutionPolicyFunc, requestTimeout);
		}

        /// <summary>
        /// Gets a request stream with retry, throttling and timeout handling.
        /// </summary>
        /// <param name="retryExecutionPolicyFunc"></param>
        /// <returns></returns>
        public Stream GetRequestStream(Func<Stream> retryExecutionPolicyFunc, int requestTimeout)
		{
			// Handler runs only between failed attempts and blocks the calling thread for
			// retryTimeout before the next try.
			AzureThrottlingRetryHandler handler = new AzureThrottlingRetryHandler((exception) =>
			{
				System.Threading.Thread.Sleep(retryTimeout);
			});

			// The timeout covers the whole retry loop, including the pauses. For example, 3
			// retries with 30 s pauses can reach the limit even when each call is quick.
			var stream = Services.TimeoutExecutionPolicy.Execute(() =>
				RetryExecutionPolicy.Execute(retryExecutionPolicyFunc, retryCount, (exception) => handler.HandleException(exception)), TimeSpan.FromMilliseconds(requestTimeout));

			return stream;
		}

		/// <summary>
		/// Provides request processing with throttling support
		/// </summary>
		/// <param name="request">Request for processing</param>
		/// <returns>Request Response</returns>
		public WebResponse GetResponse(WebRequest request, int requestTimeout)
		{
			return this.GetResponse(() => request.GetResponse(), requestTimeout);
			
		}

        /// <summary>
        /// Gets a response for the created request with retry, throttling and timeout handling.
        /// </summary>
        /// <param name="requestGetter"></param>
        /// <returns></returns>
        public WebResponse GetResponse(Func<WebRequest> requestGetter, int requestTimeout)
        {
            // A new request is built for each attempt, as in the request stream overload.
            Func<WebResponse> retryExecutionPolicyFunc = () => requestGetter().GetResponse();

            return GetResponse(retryExecutionPolicyFunc, requestTimeout);

        }

        public WebResponse GetResponse(Func<WebResponse> retryExecutionPolicyFunc, int requestTimeout)
		{
			AzureThrottlingRetryHandler handler = new AzureThrottlingRetryHandler((exception) =>
			{
				System.Threading.Thread.Sleep(retryTimeout);
			});

			// The wrapper is given the retry and timeout settings along with the response from the
			// last successful attempt.
			var response = new TimeoutWebResponse(Services.TimeoutExecutionPolicy.Execute<WebResponse>(() =>
				RetryExecutionPolicy.Execute(retryExecutionPolicyFunc, retryCount, (exception) => handler.HandleException(exception)), TimeSpan.FromMilliseconds(requestTimeout)), retryTimeout,
									TimeSpan.FromMilliseconds(requestTimeout), retryCount);

			return response;
		}

	}

}
