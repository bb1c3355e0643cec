/*
 * Blocking first-in-first-out queue guarded by one monitor: Enqueue wakes waiting consumers,
 * Dequeue waits without limit, and TryDequeue waits within a time budget.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Common.Services.Threading
{
	public sealed class SynchronizedQueue<T>
	{
		private readonly object _syncRoot = new object();
		private readonly Queue<T> _queue = new Queue<T>();

		public SynchronizedQueue()
		{
		}

		public void Enqueue(T item)
		{
			Monitor.Enter(_syncRoot);
			_queue.Enqueue(item);
			// Every waiter wakes, but each rechecks Count in its loop, so no more succeed than
			// there are items.
			Monitor.PulseAll(_syncRoot);
			Monitor.Exit(_syncRoot);
		}

		public T Dequeue()
		{
			Monitor.Enter(_syncRoot);
			while (_queue.Count == 0) Monitor.Wait(_syncRoot);
			T item = _queue.Dequeue();
			Monitor.Exit(_syncRoot);
			return item;
		}

		public bool TryDequeue(int milliseconds, out T item)
		{
			item = default(T);
			var watch = new Stopwatch();
			watch.Start();
			if (!Monitor.TryEnter(_syncRoot, TimeSpan.FromMilliseconds(milliseconds)))
			{
				return false;
			}
			watch.Stop();

			var result = false;
			while (_queue.Count == 0)
			{
				// The budget shrinks by the time spent entering the lock and then by each wait;
				// e.g. 100 ms with 30 ms to enter leaves 70, and a wake after 50 with the queue
				// still empty leaves 20.
				milliseconds -= (int)watch.ElapsedMilliseconds;
				if (milliseconds <= 0)
				{
					break;
				}
				watch.Reset();
				watch.Start();
				Monitor.Wait(_syncRoot, milliseconds);
				watch.Stop();
			}
			// Reached on timeout too, so an item that arrived during the last wait is still taken.
			if (_queue.Count > 0)
			{
				item = _queue.Dequeue();
				result = true;
			}
			Monitor.Exit(_syncRoot);
			return result;
		}
	}
}
