/*
 * Runs a producer enumerator and a consumer action on two threads joined by a BlockingQueue sized
 * by bufferSize. Run starts Consume on a thread-pool thread through the delegate's BeginInvoke,
 * drives Produce on the calling thread, then waits in EndInvoke. Either side ends the exchange
 * with CompleteAdding: the producer when its enumerator is done, the consumer when its action
 * throws.
 */
#region Usings
using System;
using Ellavan.Common.Powershell;
using System.Collections.Generic;
#endregion

namespace Ellavan.Common.Services.Threading
{
    public class ProducerConsumer<T>
    {
        public const int DefaultBufferSize = 1000;

        private readonly IEnumerator<T> m_producer;         
        private readonly Action<T> m_consumer;
        private BlockingQueue<T> m_queue;
        private volatile bool m_isRunning;

        private readonly int m_bufferSize; // buffer size for consumer

        public ProducerConsumer(IEnumerator<T> producer, Action<T> consumer, int bufferSize = DefaultBufferSize)
        {
            m_producer = producer;
            m_consumer = consumer;

            m_bufferSize = bufferSize;            
        }

        public void Run()
        {  
            // m_isRunning is never cleared, so an instance runs once; a second Run throws
            // InvalidOperationException.
            if (m_isRunning)
            {
                throw new InvalidOperationException();
            }
            m_isRunning = true;
            m_queue = new BlockingQueue<T>(m_bufferSize);

            var consumer = new Action(Consume);

            IAsyncResult asyncResult = consumer.BeginInvoke(null, null);                
            
            Produce();

            // EndInvoke blocks until Consume returns and rethrows any exception raised there, so a
            // consumer failure surfaces from Run.
            consumer.EndInvoke(asyncResult);
        }

        private void Produce()
        {
            try
            {
                while (m_producer.MoveNext())
                {
                    try
                    {
                        m_queue.Enqueue(m_producer.Current);
                    }
                    catch (InvalidOperationException)
                    {
                        // The collection has been marked as complete with regards to additions.
                        break;
                    }
                }
            }
            finally
            {
                // Completing in finally is what lets the consumer's TryDequeue return false and
                // end its loop, even when the enumerator throws.
                m_queue.CompleteAdding();
            }
        }

        private void Consume()
        {
            bool stop;
            do
            {
                T item;
                stop = !m_queue.TryDequeue(out item);
                if (!stop)
                {
                    try
                    {
                        m_consumer(item);
                    }
                    catch (Exception)
                    {
                        // Completing here makes the producer's next Enqueue throw
                        // InvalidOperationException, which Produce takes as its signal to stop
                        // before the exception is rethrown.
                        m_queue.CompleteAdding();
                        throw;
                    }               
                }
            } while (!stop);
        }
    }
}
