/*
 * Serializes calls to the target provider: Get runs it inside a using block over an AutoLock built
 * from the lock policy. The AutoLock is therefore disposed even when the target throws.
 */
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Provider
{
    public class ProviderThreadSafeDecorator<T> : IProvider<T>
    {
        readonly IProvider<T> _provider;
        readonly ILockPolicy _lockPolicy;

        public ProviderThreadSafeDecorator(IProvider<T> target, ILockPolicy lockPolicy)
        {
            _provider = Throw.IfNullElseReturn(target, ExceptionStrings.Param_Target);
            _lockPolicy = Throw.IfNullElseReturn(lockPolicy, ExceptionStrings.Param_lockPolicy);
        }

        public T Get()
        {
            using (new AutoLock(_lockPolicy))
            {
                return _provider.Get();
            }
        }
    }
}
