/*
 * Collects audit data from a provider into a buffer through a rollback-capable writer, then
 * exposes the whole buffer as a bookmark batch provider; a helper also tests whether a list has
 * items.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;

internal static class CollectionHelper
{
	internal static bool HasItems<T>(List<T> list)
	{
		if (list == null)
		{
			// A null list is rejected rather than treated as empty.
			throw new ArgumentNullException();
		}
		return list.Count != 0;
	}
}

internal sealed class AuditDataBatchProvider<TBatch> : IAuditDataBatchProvider<TBatch>, IDisposable
{
	private readonly IAuditDataProvider<TBatch> _provider;

	private readonly IBuffer<TBatch> _buffer;

	public AuditDataBatchProvider(IAuditDataProvider<TBatch> provider, IBuffer<TBatch> buffer)
	{
		_provider = provider;
		_buffer = buffer;
	}

	public IBookmarkBasedBatchProvider<TBatch> CollectAuditData()
	{
		// With no provider, collection is skipped but a batch provider over the existing buffer is
		// still returned.
		if (_provider != null)
		{
			System.Diagnostics.Trace.TraceInformation("About to collect data.");
			using (IRollbackCollectionWriter<TBatch> rollbackCollectionWriter = _buffer.AcquireContextWriter())
			{
				try
				{
					System.Diagnostics.Trace.TraceInformation("About to invoke data collection method.");
					int collectedCount = 0;
					// Items are written one at a time and counted only for the trace message
					// below.
					foreach (TBatch item in _provider.CollectAuditData())
					{
						rollbackCollectionWriter.WriteItem(item);
						collectedCount++;
					}
					System.Diagnostics.Trace.TraceInformation("Collected data count: {0}.", new object[1] { collectedCount });
				}
				catch (Exception ex)
				{
					// Undo runs on the writer before the wrapped exception propagates, and the
					// using block still disposes the writer afterwards.
					rollbackCollectionWriter.Undo();
					throw new AuditDataCollectionException(string.Format(ResourceStrings.DataCollectionFailed(), ex.Message), ex);
				}
			}
		}
		// The returned provider wraps the buffer itself, not just the items written during this
		// call.
		return new BookmarkBatchProvider<TBatch>(_buffer);
	}

	public void Dispose()
	{
		if (_provider is IDisposable disposable)
		{
			disposable.Dispose();
		}
	}
}
