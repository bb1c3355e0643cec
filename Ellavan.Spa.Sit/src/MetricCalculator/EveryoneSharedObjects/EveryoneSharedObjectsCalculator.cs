/*
 * Gathers the ids of objects shared with everyone into a set and reports how many distinct ids it
 * holds; an id put twice through the single-id Put counts once.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.Spa.Sit.MetricCalculator.EveryoneSharedObjects
{
    internal class EveryoneSharedObjectsCalculator : IEveryoneSharedObjectsCalculator
    {
        private readonly HashSet<int> everyoneSharedObjectsIds = new HashSet<int>();
        /// <summary>
        /// Consumer that can receive the whole id set at once; the constructor stores it without a
        /// null check.
        /// </summary>
        private readonly IDisposableConsumer<int> everyoneSharedObjectsIdsConsumer;

        private bool disposed;

        public EveryoneSharedObjectsCalculator(IDisposableConsumer<int> everyoneSharedObjectsIdsConsumer)
        {
            this.everyoneSharedObjectsIdsConsumer = everyoneSharedObjectsIdsConsumer;
        }

        public void Put(int everyoneSharedObjectId)
        {
            everyoneSharedObjectsIds.Add(everyoneSharedObjectId);
        }

        public void Put(IEnumerable<int> everyoneSharedObjectsIds)
        {
            this.everyoneSharedObjectsIds.AddRange(everyoneSharedObjectsIds);
        }

        /// <summary>
        /// Returns the number of distinct ids put so far, which is zero when nothing was put.
        /// </summary>
        public int Calculate()
        {
            int count = everyoneSharedObjectsIds.Count;

            return count;
        }

        private void ConsumerDispose()
        {
            ((IDisposable) everyoneSharedObjectsIdsConsumer).Dispose();
        }

        /// <summary>
        /// Passes the whole set to the consumer in one Put call, not id by id.
        /// </summary>
        private void FlushMetric()
        {
            everyoneSharedObjectsIdsConsumer.Put(everyoneSharedObjectsIds);
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
    }
}
