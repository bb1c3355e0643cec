/*
 * Pairs a Graph batch request with a callback for its response; the task's Id is the request's
 * RequestId.
 */
using System;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot
{
	internal class TeamsCollectingBatchTask
	{
		private readonly BatchRequest request;

		private readonly Action<BatchResponse> processResponse;

		public Guid Id => request.RequestId;

		public BatchRequest Request => request;

		public TeamsCollectingBatchTask(BatchRequest request, Action<BatchResponse> processResponse)
		{
			this.request = request;
			this.processResponse = processResponse;
		}

		public void ProcessResponse(BatchResponse batchResponse)
		{
			// A null callback means the response to this request is ignored.
			if (processResponse != null)
			{
				processResponse(batchResponse);
			}
		}
	}
}
