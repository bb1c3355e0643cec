/*
 * Runs a paged directory search through IDirectorySearcher's Begin/End pair and blocks the calling
 * thread until every page has been fetched and the last handler call has returned. Each completed
 * page ends its search and then starts the next one with that page's cookie, passing the same
 * completion delegate again, so the pages form a chain of callbacks rather than a loop. Pages that
 * carry entries are posted to the handler through an AsyncOperation created on the calling thread,
 * and so is the final page even when it is empty. An AutoResetEvent lets only one handler call run
 * at a time. Any exception from the search, from cancellation or from the handler is stored and
 * rethrown to the caller after the waits.
 */
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.Services.Threading;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;

using SearchCookie = Ellavan.Common.ActiveDirectory.Cookie;

sealed class AsyncDirectorySearcher
{
    /// <summary>
    /// The searcher whose BeginSearchDirectory and EndSearchDirectory calls are chained; one
    /// instance serves every page of a search.
    /// </summary>
    private readonly IDirectorySearcher _searcher;

    internal AsyncDirectorySearcher(IDirectorySearcher searcher)
    {
        _searcher = searcher;
    }

    /// <summary>
    /// Blocks until the search started from initialCookie has no more data, or until a search
    /// error, cancellation or handler error ends it. lastPageHandler may be null, in which case
    /// pages are fetched but not reported; otherwise it receives every posted page.
    /// </summary>
    internal void SearchDirectory(SearchCookie initialCookie, Action<DirectorySearchResult> lastPageHandler, ICancellationToken cancellationToken)
    {
        // Written by the posted callback or by the completion delegate on other threads, and read
        // after the waits. The first page that finds it non-null stops the chain.
        Exception userHandlerException = null;
        // Signalled once the chain stops, whether by the last page, a stored handler error or an
        // exception.
        ManualResetEvent completionEvent = new ManualResetEvent(false);
        // Starts signalled so the first page does not wait. It is reset before each post and set
        // again when the handler returns, so a page never reports while the previous handler call
        // is still running.
        AutoResetEvent asyncOperationEvent = new AutoResetEvent(true);

        // Declared before it is assigned so the delegate can pass itself to BeginSearchDirectory
        // for the next page.
        Action<IAsyncResult> searchCompletionHandler = null;

        // Captures the synchronization context current at the call, so Post runs the handler there
        // instead of on the thread that completed the search.
        AsyncOperation userHandlerThreadLightProcessHolder = AsyncOperationManager.CreateOperation(null);

        searchCompletionHandler = delegate(IAsyncResult asyncResult)
                        {
                            try
                            {
                                DirectorySearchResult searchResult = null;
                                // The callback reads this invocation's own searchResult local,
                                // which is assigned before Post, so each post reports its own
                                // page.
                                SendOrPostCallback reportAsyncResultCallback = new SendOrPostCallback(delegate
                                                                        {
                                                                            try
                                                                            {
                                                                                if (lastPageHandler != null)
                                                                                    lastPageHandler(searchResult);
                                                                            }
                                                                            catch (Exception handlerException)
                                                                            {
                                                                                userHandlerException = handlerException;
                                                                            }
                                                                            finally
                                                                            {
                                                                                asyncOperationEvent.Set();
                                                                            }
                                                                        });

                                // Waits for the previous page's handler to finish. The immediate
                                // Set puts the auto-reset event back to signalled, so the wait
                                // only holds back the chain.
                                asyncOperationEvent.WaitOne();
                                asyncOperationEvent.Set();

                                // A handler error from an earlier page ends the search here,
                                // without fetching or reporting the current page.
                                if (userHandlerException != null)
                                {
                                    completionEvent.Set();
                                    // no need to continue if handler already raised with error
                                    return;
                                }

                                searchResult = _searcher.EndSearchDirectory(asyncResult);

                                // A cancellation exception is caught below, stored, and rethrown
                                // by SearchDirectory once the waits end.
                                if (cancellationToken != null)
                                    cancellationToken.ThrowIfCancellationRequested();

                                // Intermediate pages with no entries are skipped, while the final
                                // page is always posted, even when it is empty.
                                if (searchResult.Entries.Any() || (!searchResult.MoreData))
                                {
                                    // Reset before posting so that both the next page's wait and
                                    // the caller's final wait block until the callback's finally
                                    // sets it.
                                    asyncOperationEvent.Reset();

                                    // reset handle to be able to find out when user result has been processed
                                    userHandlerThreadLightProcessHolder.Post(reportAsyncResultCallback, null); // report (asynchronously) about results
                                }



                                // More data means another page: this result's cookie starts the
                                // next search with this same delegate, and completionEvent stays
                                // unset.
                                if (searchResult.MoreData)
                                {
                                    // Traces the initial cookie's bytes, each appended as decimal
                                    // text with no separator, so the bytes 1 and 23 appear as
                                    // "123".
                                    var sb = new StringBuilder();
                                    var cookie = initialCookie;
                                    var cookieArray = (cookie == null) ? null : cookie.Value;

                                    if (null != cookieArray)
                                    {
                                        foreach (var singlebyte in initialCookie.Value)
                                        {
                                            sb.Append(singlebyte);
                                        }

                                        Ellavan.Common.Services.TraceHelper.TraceVerbose(ResourceStrings.GetString(-1403002842), sb.ToString());
                                    }

                                    //continue search
                                    _searcher.BeginSearchDirectory(searchResult.Cookie, searchCompletionHandler);
                                }
                                else
                                {
                                    completionEvent.Set();
                                }
                            }
                            catch (Exception exception)
                            {
                                // Covers EndSearchDirectory failures, cancellation and errors from
                                // starting the next page; the waiting caller rethrows it.
                                userHandlerException = exception;
                                completionEvent.Set();
                            }
                        };

        _searcher.BeginSearchDirectory(initialCookie, searchCompletionHandler);

        // Both waits are needed, because the chain can finish while the last posted handler call
        // is still running, and asyncOperationEvent is only signalled again when that call
        // returns.
        completionEvent.WaitOne();
        asyncOperationEvent.WaitOne();

        // A search error and a handler error share one slot, so whichever was written last is the
        // one thrown.
        if (userHandlerException != null)
            throw userHandlerException;
    }
}
