using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
    // A filter made of other filters whose results are folded by a fresh logic operation on each
    // call (lost from this assembly; written from its callers: Add, collection initializers, and
    // the AndOperation/OrOperation accumulators).
    public class CompositeFilter<T, TOperation> : IFilter<T>, IEnumerable<IFilter<T>>
        where TOperation : ILogicOperation
    {
        private readonly Func<TOperation> operationFactory;
        private readonly List<IFilter<T>> filters = new List<IFilter<T>>();

        public CompositeFilter(Func<TOperation> operationFactory)
        {
            this.operationFactory = operationFactory;
        }

        public void Add(IFilter<T> filter)
        {
            filters.Add(filter);
        }

        public bool Filter(T obj)
        {
            TOperation operation = operationFactory();
            foreach (IFilter<T> filter in filters)
            {
                operation.Accumulate(filter.Filter(obj));
            }
            return operation.Result;
        }

        public IEnumerator<IFilter<T>> GetEnumerator()
        {
            return filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
