/*
 * Pairs one Graph batch request with the callback that handles its reply: callers send the request
 * from GetRequest, then pass the returned response to ProcessResponse, which forwards it to the
 * callback.
 */
using Ellavan.Common.MicrosoftGraph;
using System;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public class MailboxFolderBatchCommand
    {
        private readonly BatchRequest _request;
        private readonly Action<BatchResponse> _responseProcessor;

        public MailboxFolderBatchCommand(BatchRequest req, Action<BatchResponse> processor)
        {
            _request = req;
            _responseProcessor = processor;
        }

        public BatchRequest GetRequest()
        {
            return _request;
        }

        public void ProcessResponse(BatchResponse batchResponse)
        {
            _responseProcessor.Invoke(batchResponse);
        }
    }
}
