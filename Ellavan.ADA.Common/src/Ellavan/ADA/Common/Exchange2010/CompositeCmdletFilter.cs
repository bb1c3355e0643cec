/*
 * Combines several cmdlet filters into one by feeding each child filter's verdict on an event into
 * a fresh TOperation accumulator, whose Result becomes the combined answer.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CompositeCmdletFilter<TOperation> : ICmdletFilter
        where TOperation : ILogicOperation, new()
    {
        public delegate TOperation OperationProvider();

        private readonly List<ICmdletFilter> _filters = new List<ICmdletFilter>();
        private readonly OperationProvider _operationProvider;

        public CompositeCmdletFilter(OperationProvider operationProvider)
        {
            _operationProvider = operationProvider;
        }

        public bool Predicate(AALResult._Event aalEvent)
        {
            // A new accumulator per call keeps earlier events out of the result; every child runs
            // in the order it was added, with no early exit.
            var accumulator = _operationProvider();
            _filters.ForEach(f => accumulator.Accumulate(f.Predicate(aalEvent)));
            return accumulator.Result;
        }

        public void Add(ICmdletFilter filter)
        {
            // Adding a filter that is already present has no effect, since Contains compares by
            // equality.
            if (!_filters.Contains(filter))
                _filters.Add(filter);
        }
    }
}
