/*
 * One-method contract: process a reader of whatever type T stands for.
 */
namespace Ellavan.Spa.Sit.Snapshot.Processor
{
    interface ISnapshotProcessor<T>
    {
        void Process(T reader);
    }
}
