// Written from its callers (126's ContainerCollectManager and ItemCollector): the four-context arity of
// IContextCreationPolicy, beside the others in ContextContracts.cs, Values.cs and ContextCreationPolicy5.cs.
namespace Ellavan.Spa.Common
{
    /// <summary>Creates a T from four context values.</summary>
    public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4>
    {
        T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4);
    }
}
