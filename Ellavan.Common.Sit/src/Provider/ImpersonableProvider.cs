/*
 * Calls the target provider while an impersonation context created by the Impersonable base is
 * active. The using block disposes that context after the call, even when the target throws.
 */
using System.Security.Principal;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Impersonation;

namespace Ellavan.Common.Sit.Provider
{
    public class ImpersonableProvider<T> : Impersonable, IProvider<T>
    {
        readonly IProvider<T> _targetProvider;

        public ImpersonableProvider(IProvider<T> target, ICreationPolicy<ImpersonationToken> tokenCreationPolicy) : base(tokenCreationPolicy)
        {
            _targetProvider = Throw.IfNullElseReturn(target, ExceptionStrings.Param_Target);
        }

        public T Get()
        {
            using (CreateImpersonationContext())
            {
                return _targetProvider.Get();
            }
        }
    }
}
