/*
 * Pairs one Graph batch request with a callback that handles its response; the task's Id is the
 * request's RequestId.
 */
using System;

using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot
{
   public class MembershipCollectingTask
   {
      private readonly BatchRequest request;
      private readonly Action<BatchResponse> responseProcessor;

      public Guid Id
      {
         get { return this.request.RequestId; }
      }

      public BatchRequest Request
      {
         get { return this.request; }
      }

      public MembershipCollectingTask(BatchRequest req,
                                      Action<BatchResponse> processor)
      {
         this.request = req;
         this.responseProcessor = processor;
      }

      public void ProcessResponse(BatchResponse batchResponse)
      {
         // Without a processor, ProcessResponse does nothing and the response is dropped.
         if (this.responseProcessor != null)
         {
            this.responseProcessor(batchResponse);
         }
      }
   }
}
