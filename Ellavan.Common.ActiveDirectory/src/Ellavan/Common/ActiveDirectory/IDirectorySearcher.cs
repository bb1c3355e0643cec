/*
 * Declares directory searching in three forms: a synchronous call that returns a result for a
 * cookie, calls that pass results to a handler, and a Begin/End asynchronous pair.
 */
using System;

namespace Ellavan.Common.ActiveDirectory
{
    public interface IDirectorySearcher
    {
        DirectorySearchResult SearchDirectory(Cookie cookie);

        void SearchDirectory(Action<DirectorySearchResult> handler);

        void SearchDirectory(Cookie cookie, Action<DirectorySearchResult> handler);

        IAsyncResult BeginSearchDirectory(Cookie cookie, Action<IAsyncResult> callback = null);

        DirectorySearchResult EndSearchDirectory(IAsyncResult asyncResult);
    }
}
