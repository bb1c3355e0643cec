/*
 * Decides, after each batch round, which sub-requests to send again, which to give up on, and when
 * the next call may start. CheckResponse turns Retry-After headers, per-status default waits,
 * next-link waits and mandatory waits into candidate times, then returns the latest of them in an
 * ErrorPolicyResult. A per-request error counter kept on the instance limits retries that lack a
 * usable Retry-After, so the limit only counts rounds checked by the same policy object.
 * Subclasses can change how a Retry-After value becomes a wait.
 */
namespace Ellavan.Common.MicrosoftGraph
{
	using Ellavan.Common.AzureApi.GraphApi;
	using Ellavan.Common.AzureApi.JSON;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	public abstract class BatcherPolicy : IBatcherErrorPolicy
	{
		protected BatcherPolicy(BatcherPolicySettings? policySettings = null)
		{
			var settings = policySettings ?? new BatcherPolicySettings();
			this.MaxRetriesOnErrorCount = settings.ErrorRetryCount;
			// All wait values are in seconds, because CheckResponse adds them with AddSeconds.
			// Statuses that are not in this table get no default wait.
			this.WaitTimeByResponseStatus = new Dictionary<int, int>
			{
				{ HttpStatusCodes.TooManyRequests, settings.TooManyRequestsWaitTime },
				{ HttpStatusCodes.ServiceUnavailable, settings.ServiceUnavailableWaitTime},
			};

			this.NextLinkWaitTime = settings.NextLinkWaitTime;
			this.MandatoryWaitTime = settings.MandatoryWaitTime;
		}

		/// <summary>
		/// A forbidden status throws out of CheckResponse, so the whole round is abandoned, not
		/// just that one response.
		/// </summary>
		private void ThrowIfAuthenticationFailed(int status, string error, string message)
		{
			if (status == HttpStatusCodes.Forbidden)
			{
				Trace.TraceError($"{status} {error} {message}");
				throw new AzureAdAuthenticationException(message);
			}
		}

		#region Public Methods for accessing properties

		public virtual ErrorPolicyResult CheckResponse(IEnumerable<BatchResponse> responses)
		{
			var now = DateTime.UtcNow;

			var newRequests = new List<BatchRequest>();
			var failed = new List<BatchResponse>();
			var times = new List<DateTime>();
			foreach (var response in responses)
			{
				if (response.Body is null) { continue; }
				if (this.NextLinkWaitTime > 0 && !string.IsNullOrEmpty(response.Body.OdataNextLink))
				{
					times.Add(now.AddSeconds(this.NextLinkWaitTime));
				}

				if (this.MandatoryWaitTime > 0)
				{
					var time = now.AddSeconds(this.MandatoryWaitTime);
					times.Add(time);
				}

				if (response.Body.Error)
				{
					this.ThrowIfAuthenticationFailed(response.Status, response.Body.ErrorCode, response.Body.ErrorMessage);
					string? retryAfter = string.Empty;
					bool parsed = false;
					double retryTime = 0;
					if (response.Headers is not null)
					{
						parsed = response.Headers.TryGetValue(O365.RetryAfterHeaderName, out retryAfter);
						if (parsed)
						{
							parsed = double.TryParse(retryAfter, out retryTime);
						}
					}

					Trace.TraceInformation($"{response.Request.RequestId} {string.Format(Resources.Trace_Retry_Response_Is_, retryAfter, response.Status)}" +
										   $" {response.Body.ErrorCode} {response.Body.ErrorMessage} {Resources.Trace_Try_Repeat_Again}");

					// A parsed Retry-After requeues the request without touching the error
					// counter; otherwise the counter decides between a retry and the failed list.
					// Example: with Retry-After 30 and a mandatory wait of 2, the times now+2 and
					// now+30 are added, and the max taken below makes the next call now+30.
					double waitTime = 0;
					if (parsed)
					{
						waitTime = this.GetRetryAfterTime(response, retryTime);
						newRequests.Add(response.Request.Clone());
					}
					else if (this.CheckErrorCounter(response))
					{
						if (this.WaitTimeByResponseStatus.TryGetValue(response.Status, out var time))
						{
							Trace.TraceInformation($"{response.Request.RequestId} {Resources.Trace_Status_Base 
								+ string.Format(Resources.Trace_Default_Wait_Time_, response.Status, time)}");
							waitTime = time;
						}

						newRequests.Add(response.Request.Clone());
					}
					else { failed.Add(response); }

					// A zero wait, such as Retry-After 0, adds no time, but the request has still
					// been requeued.
					if (waitTime > 0)
					{
						var retryDate = now.AddSeconds(waitTime);
						times.Add(retryDate);
					}
				}
				else { failed.Add(response); }
			}

			var dateNextCall = times.Any() ? times.Max() : now;
			return new ErrorPolicyResult(true, dateNextCall, newRequests, failed);
		}

		protected virtual double GetRetryAfterTime(BatchResponse r, double retryAfter) => retryAfter;

		/// <summary>
		/// Clones keep the RequestId, so all retries of one request share a count. Example with a
		/// maximum of 2: the first error stores 1 and the second stores 2, and both return true;
		/// the third computes 3 and returns false without storing it. The first error always
		/// passes, even when the maximum is 0.
		/// </summary>
		protected bool CheckErrorCounter(BatchResponse r)
		{
			if (this.ErrorsByRequest.TryGetValue(r.Request.RequestId, out var count))
			{
				count += 1;

				if (count > this.MaxRetriesOnErrorCount)
				{
					return false;
				}

				this.ErrorsByRequest[r.Request.RequestId] = count;
			}
			else
			{
				this.ErrorsByRequest.Add(r.Request.RequestId, 1);
			}

			return true;
		}

		protected static bool TryExtractRetryAfter(JsonNode node, out double retryAfter)
		{
			if (node.Properties[O365.Body].GetNodeValue().
						TryGetProperty(O365.RetryAfterHeaderName, out var value))
			{
				retryAfter = Convert.ToDouble(value);
				return true;
			}

			retryAfter = 0;
			return false;
		}

		protected static string ExtractError(JsonNode node)
		{
			if (node.TryGetProperty(O365.Code, out var value)) { return value; }
			return string.Empty;
		}

		protected static string ExtractErrorMessage(JsonNode node)
		{
			if (node.TryGetProperty(O365.messageResult, out var value)) { return value; }
			return string.Empty;
		}

		#endregion

		#region private fields and properies

		private readonly Dictionary<Guid, int> ErrorsByRequest = new();
		private readonly int MaxRetriesOnErrorCount;
		private readonly Dictionary<int, int> WaitTimeByResponseStatus;
		private readonly int NextLinkWaitTime;
		private readonly int MandatoryWaitTime;

		#endregion
	}
}
