// Written from its callers (126's snapshot Factory registers its reader, writer and decorator
// policies, made with ContextCreationPolicyFactory, on the binders): registration of a context
// creation policy over the object[] context, as the binder's own policy type.
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationPolicyBinder;

namespace Ellavan.Spa.Common
{
    public static class CreationPolicyBinderExtensions
    {
        public static void Register<TOut>(this ICreationPolicyBinder binder, IContextCreationPolicy<TOut, object[]> creationPolicy)
        {
            binder.Register(new FunctionCreationPolicy<object[], TOut>(creationPolicy.Create));
        }
    }
}
