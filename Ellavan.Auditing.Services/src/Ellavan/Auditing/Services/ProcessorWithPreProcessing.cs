/*
 * Chains two processors: && short-circuits, so the main processor runs only when the pre-processor
 * returns true, and the result is true only when both do.
 */
namespace Ellavan.Auditing.Services
{
    public class ProcessorWithPreProcessing<T> : IProcessor<T>
    {
        private readonly IProcessor<T> _preProcessor;
        private readonly IProcessor<T> _processor;

        public ProcessorWithPreProcessing(
            IProcessor<T> preProcessor,
            IProcessor<T> processor)
        {
            _processor = processor;
            _preProcessor = preProcessor;
        }

        public bool Process(T item) => _preProcessor.Process(item) && _processor.Process(item);
    }
}
