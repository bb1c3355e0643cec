// The rest of the partial SessionsMap (missing from the tree), written from its callers in
// SessionsMap.cs: work without a result, run under the lock policy.
using System;

namespace UAVRServer
{
    partial class SessionsMap
    {
        public void ExecuteFuncUnderLock(Action action)
        {
            ExecuteFuncUnderLock(() =>
            {
                action();
                return true;
            });
        }
    }
}
