/*
 * Non-blocking lock contract: TryLock returns whether the lock was taken, and Unlock releases it.
 */
namespace Ellavan.Common.Sit.LockFreePolicy
{
    public interface ILockFreePolicy
    {
        bool TryLock();

        void Unlock();
    }
}
