/*
 * Base processor whose public Process only forwards to the subclass's ProcessCore.
 */
namespace Ellavan.Auditing.Services
{
    public abstract class Processor<T> : IProcessor<T>
    {
        protected abstract bool ProcessCore(T item);

        public bool Process(T item) => ProcessCore(item);
    }
}
