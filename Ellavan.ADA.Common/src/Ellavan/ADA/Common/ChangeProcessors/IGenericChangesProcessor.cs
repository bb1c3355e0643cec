/*
 * Contract processing changes of any input type; T is contravariant.
 */
namespace Ellavan.ADA.Common.ChangeProcessors
{
    public interface IGenericChangesProcessor<in T>
    {
        void ProcessChanges(T changes);
    }
}
