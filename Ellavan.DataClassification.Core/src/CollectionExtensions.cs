using System;
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Splitting sequences into batches and acting on each item, as the readers and writers use.
    /// </summary>
    public static class CollectionExtensions
    {
        public static IEnumerable<List<T>> Batch<T>(this IEnumerable<T> source, int size) => BatchSequence.Batch(source, size);

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }

    public static class BatchSequence
    {
        /// <summary>
        /// Consecutive batches of at most size items; the last one may be shorter.
        /// </summary>
        public static IEnumerable<List<T>> Batch<T>(IEnumerable<T> source, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }
            if (batch.Count > 0)
            {
                yield return batch;
            }
        }
    }
}
