/*
 * Carries the outcome of an error-handling decision for a batch: whether to keep going, a time to
 * wait until, requests to resend, and responses that are final. The full constructor copies both
 * sequences into new lists, so later changes to the caller's collections are not seen here, and a
 * null sequence becomes an empty list.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.MicrosoftGraph.Models;

namespace Ellavan.Common.MicrosoftGraph
{
    public class ErrorPolicyResult
    {
        /// <summary>
        /// Leaves every property at its initializer: continue, no retries, no final responses, and
        /// a wait time of the moment of construction.
        /// </summary>
        public ErrorPolicyResult()
        {
        }

        public ErrorPolicyResult(bool continueExecution, DateTime waitTime, IEnumerable<BatchRequest> retryRequests = null, IEnumerable<BatchResponse> finalResponses = null)
        {
            ContinueExecution = continueExecution;

            WaitTime = waitTime;

            RetryRequests = retryRequests == null ? new List<BatchRequest>() : new List<BatchRequest>(retryRequests);
            FinalResponses = finalResponses == null ? new List<BatchResponse>() : new List<BatchResponse>(finalResponses);
        }


        public bool ContinueExecution { get; private set; } = true;

        public IEnumerable<BatchRequest> RetryRequests { get; private set; } = new List<BatchRequest>();

        public IEnumerable<BatchResponse> FinalResponses { get; private set; } = new List<BatchResponse>();

        /// <summary>
        /// Set to the UTC time when the object is built, so by default the wait point has already
        /// been reached once it is read.
        /// </summary>
        public DateTime WaitTime { get; private set; } = DateTime.UtcNow;
    }
}
