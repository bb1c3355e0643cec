/*
 * Declares running a batch of GET requests and returning their batch responses.
 */
using System.Collections.Generic;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface VelleNoGraphBatcher
    {
        IEnumerable<BatchResponse> ExecuteBatchGet(IEnumerable<BatchRequest> batch);
    }
}
