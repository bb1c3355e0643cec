// Written from its callers (147's SnapshotReaderFactory and SnapshotReaderZipArchiveProxy): the
// five-context arity of IContextCreationPolicy, beside the others in ContextContracts.cs and Values.cs.
namespace Ellavan.Spa.Common
{
    /// <summary>Creates a T from five context values.</summary>
    public interface IContextCreationPolicy<out T, in TContext1, in TContext2, in TContext3, in TContext4, in TContext5>
    {
        T Create(TContext1 context1, TContext2 context2, TContext3 context3, TContext4 context4, TContext5 context5);
    }
}
