/*
 * Creates IEventCollectorStub instances, which callers own and must dispose.
 */
namespace Ellavan.ADA.Common.EventCollector
{
    public interface IEventCollectorStubFactory
    {
        IEventCollectorStub CreateStub();
    }
}
