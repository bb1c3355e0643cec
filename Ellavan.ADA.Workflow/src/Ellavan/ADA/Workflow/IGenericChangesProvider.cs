/*
 * Declares a provider of native changes of type T together with the processor for them.
 */
using Ellavan.ADA.Common.ChangeProcessors;

namespace Ellavan.ADA.Workflow
{
    public interface IGenericChangesProvider<T>
    {
        T GetNativeChanges();
        IGenericChangesProcessor<T> GetChangesProcessor();
    }
}
