/*
 * Runs a paged asynchronous search in which fetching the next page overlaps handling the previous
 * one. Each callback ends a search, posts the result to the handler through the captured
 * synchronization context, and starts the next search while moreDataFunc returns true.
 * consumerResetEvent keeps handler runs from overlapping. producerResetEvent releases the blocked
 * caller, which rethrows any stored search or handler exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.Threading
{
  public class ProducerConsumerAsyncManager
	{
		
		public static void Process<T>(Func<AsyncCallback, IAsyncResult> beginSearch, Func<IAsyncResult, T> endSearchFunc, Func<bool> moreDataFunc, Action<T> handler)
    {
      var producerResetEvent = new ManualResetEvent(false);
      // This event starts signaled so the first page does not wait on a handler.
      var consumerResetEvent = new ManualResetEvent(true);
      
			Exception exception = null;
			AsyncCallback callback = null;
			// This captures the caller's synchronization context; with none, Post runs the handler
			// on the thread pool.
			var asyncOperation = AsyncOperationManager.CreateOperation(null);
			callback = ar => {				
				try {	
					
					// Waits for the previous page's handler to finish before ending this search.
					consumerResetEvent.WaitOne();
					// A handler failure recorded earlier stops the loop here without starting
					// another search.
					if (exception != null) {
						consumerResetEvent.Set();
						producerResetEvent.Set();
						return;
					}
					var list = endSearchFunc(ar);
					if (list is IList<IChange>) {
						IList<IChange> item = (IList<IChange>)list;
						Trace.TraceInformation("Got new list with {0} records", item.Count);
					}
					// The event is reset before posting, so the next callback or the final wait
					// blocks until this handler finishes.
					consumerResetEvent.Reset();

					asyncOperation.Post(item=>{
						try {
							handler?.Invoke(list);
						} 
						catch (Exception ex) {
							Trace.TraceInformation("Record handling exception");
							exception = ex;
						}
						finally {
							consumerResetEvent.Set();
						}
					}, null);

					if (moreDataFunc()) {
						beginSearch(callback);
					}
					else {
						// The caller is released only after the last handler has completed.
						consumerResetEvent.WaitOne();
						producerResetEvent.Set();
					}
				} 
				catch (Exception ex) {
					Trace.TraceInformation("EndSearch exception");
					exception = ex;
					consumerResetEvent.WaitOne();
					consumerResetEvent.Set();
					producerResetEvent.Set();
				}
			};

      beginSearch(callback);

			producerResetEvent.WaitOne();
			if (exception != null) { 
				throw exception;
			}
    }
  }
}
