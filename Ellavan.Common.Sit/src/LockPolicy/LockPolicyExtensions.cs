using System;

namespace Ellavan.Common.Sit.LockPolicy
{
    /// <summary>
    /// Runs an action or function while the lock policy is held (its callers: 060's
    /// OperationServiceMessageHandlerBase). The lock is released however the call ends.
    /// </summary>
    public static class LockPolicyExtensions
    {
        public static void ExecuteWithLock(this ILockPolicy lockPolicy, Action action)
        {
            using (new AutoLock(lockPolicy))
            {
                action();
            }
        }

        public static T ExecuteWithLock<T>(this ILockPolicy lockPolicy, Func<T> function)
        {
            using (new AutoLock(lockPolicy))
            {
                return function();
            }
        }
    }
}
