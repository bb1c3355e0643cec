/*
 * Processor that accepts every item, returning true without inspecting it.
 */
namespace Ellavan.Auditing.Services
{
    public class ProcessorStub<T> : Processor<T>
    {
        protected override bool ProcessCore(T item) => true;
    }
}
