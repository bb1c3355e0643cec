/*
 * A reader-writer lock contract: each Enter pairs with the matching Exit for that mode, IsReadLock
 * and IsWriteLock report what is held, and the TryEnter overloads take either milliseconds or a
 * TimeSpan.
 */
using System;

namespace Ellavan.Common.Services.Threading
{
    public interface IReaderWriterSynchronizationContext : IDisposable
	{
		bool IsReadLock { get; }

		bool IsWriteLock { get; }

		void EnterReadLock();

		void EnterWriteLock();

		void ExitReadLock();

		void ExitWriteLock();

		bool TryEnterReadLock(int timeout);

		bool TryEnterReadLock(TimeSpan timeout);

		bool TryEnterWriteLock(int timeout);

		bool TryEnterWriteLock(TimeSpan timeout);
	}
}
