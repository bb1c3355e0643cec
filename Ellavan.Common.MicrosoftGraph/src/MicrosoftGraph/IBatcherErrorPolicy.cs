/*
 * Declares an inspection of a set of batch responses that reports its outcome as an
 * ErrorPolicyResult.
 */
using System.Collections.Generic;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface IBatcherErrorPolicy
    {
        ErrorPolicyResult CheckResponse(IEnumerable<BatchResponse> responses);
    }
}
