/*
 * Sends one item to every processor and returns true only if all of them return true. An empty set
 * of processors returns true.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    public class CompositeProcessor<T> : IProcessor<T>
    {
        /// <summary>
        /// Holds the passed sequence itself, not a copy.
        /// </summary>
        readonly IEnumerable<IProcessor<T>> _processors;
        
        public CompositeProcessor(params IProcessor<T>[] processors)
        {
            _processors = processors;
        }

        public CompositeProcessor(IEnumerable<IProcessor<T>> processors)
        {
            _processors = processors;
        }

        public bool Process(T item)
        {
            var result = true;
            foreach (var processor in _processors)
            {
                // The &= operator does not short-circuit, so the later processors still run after
                // one returns false.
                result &= processor.Process(item);
            }
            return result;
            
        }
    }
}
