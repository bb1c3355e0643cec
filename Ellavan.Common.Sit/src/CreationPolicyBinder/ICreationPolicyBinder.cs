/*
 * Registry of creation policies keyed by output type, each building a TOut from an object array.
 */
using Ellavan.Common.Sit.CreationPolicy;

namespace Ellavan.Common.Sit.CreationPolicyBinder
{
    public interface ICreationPolicyBinder
    {
        ICreationPolicy<object[], TOut> GetCreationPolicy<TOut>();

        void Register<TOut>(ICreationPolicy<object[], TOut> creationPolicy);

        void Unregister<TOut>();
    }
}
