/*
 * Groups items from an enumerator into batches of batchSize and passes each batch to handler. It
 * uses ProducerConsumer, so enumeration and handling overlap on two threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common;

namespace Ellavan.Common.Services.Threading
{
    public static class ProducerConsumerEnumerable
    {
        public static void Run<T>(IEnumerator<T> enumerator, Action<IEnumerable<T>> handler, int batchSize,
            int bufferSize = ProducerConsumer<T>.DefaultBufferSize)
        {
            var accumulationBuffer = new List<T>();

            var producerConsumer = new ProducerConsumer<T>(enumerator, item =>
                                    {
                                        accumulationBuffer.Add(item);
                                        // The buffer is cleared after every batch, so the count
                                        // matches only at batchSize. With batchSize 3 and seven
                                        // items, the handler gets two copied lists of three, and
                                        // the last item arrives after Run returns. A batchSize of
                                        // 0 throws DivideByZeroException.
                                        if (accumulationBuffer.Count % batchSize == 0)
                                        {
                                            handler(accumulationBuffer.ToList());
                                            accumulationBuffer.Clear();
                                        }
                                    }, bufferSize);

            producerConsumer.Run();
            
            if (CollectionHelper.IsNonEmptyCollection(accumulationBuffer))
            {
                handler(accumulationBuffer);
            }
        }
    }
}
