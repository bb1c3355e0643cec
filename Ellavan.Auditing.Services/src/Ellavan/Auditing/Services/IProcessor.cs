namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementations (Processor, CompositeProcessor,
    /// FilteredProcessor, ProcessorWithPreProcessing). True means the item was handled.
    /// </summary>
    public interface IProcessor<T>
    {
        bool Process(T item);
    }
}
