/*
 * Both classes meet the lock policy interfaces while doing nothing, for callers that must be given
 * a policy but need no locking.
 */
namespace Ellavan.Common.Sit.LockPolicy
{
    public class NoLockPolicy : ILockPolicy
    {
        public void Lock()
        {
        }

        public void Unlock()
        {
        }
    }

    public class NoLockPolicy<TContext> : ILockPolicy<TContext>
    {
        public void Lock(TContext context)
        {
        }

        public void Unlock(TContext context)
        {
        }
    }
}
