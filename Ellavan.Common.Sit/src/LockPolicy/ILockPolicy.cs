/*
 * Blocking lock contracts: one without arguments and one taken and released per context value.
 */
namespace Ellavan.Common.Sit.LockPolicy
{
    public interface ILockPolicy
    {
        void Lock();

        void Unlock();
    }

    public interface ILockPolicy<TContext>
    {
        void Lock(TContext context);

        void Unlock(TContext context);
    }
}
