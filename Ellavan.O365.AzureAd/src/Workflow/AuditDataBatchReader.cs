using System;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Workflow
{
    /// <summary>
    /// Reader that drops every change for which the filter returns true, and always stays one item
    /// ahead of the caller.
    /// </summary>
    internal class AuditDataBatchReader : IBookmarkBasedReader<AzureAdChange>
    {
        private readonly IBookmarkBasedReader<AzureAdChange> _bookmarkBasedReader;
        private readonly Func<AzureAdChange, bool> _filter;

        public AuditDataBatchReader(IBookmarkBasedReader<AzureAdChange> bookmarkBasedReader,
            Func<AzureAdChange, bool> filter)
        {
            _bookmarkBasedReader = bookmarkBasedReader;
            _filter = filter;
        }

        /// <summary>
        /// Peeks at the next unfiltered item, so this getter can advance the inner reader; the item
        /// is kept and returned by the next Read.
        /// </summary>
        public bool EndOfContext
        {
            get
            {
                if (_bookmarkedItem == null && _bookmarkBasedReader.EndOfContext)
                    return true;

                if (_bookmarkedItem == null)
                    _bookmarkedItem = GetNextItem();

                return _bookmarkedItem.Item == null;
            }
        }

        public void Close()
        {
            _bookmarkBasedReader.Close();
        }

        public void Commit(Bookmark bookmark)
        {
            _bookmarkBasedReader.Commit(bookmark);
        }

        public void Dispose()
        {
            _bookmarkBasedReader.Dispose();
        }

        private BookmarkedItem<AzureAdChange> _bookmarkedItem;
        /// <summary>
        /// Returns the item read ahead earlier and reads the next one. When nothing is left, the
        /// last real item takes the final bookmark, so committing it also covers the skipped tail.
        /// </summary>
        public BookmarkedItem<AzureAdChange> Read()
        {
            if (_bookmarkedItem == null)
            {
                _bookmarkedItem = GetNextItem();
                if (_bookmarkedItem.Item == null)
                    return _bookmarkedItem;
            }

            var currentBookmarkedItem = _bookmarkedItem;
            _bookmarkedItem = GetNextItem();

            if (_bookmarkedItem.Item == null)
                currentBookmarkedItem = new BookmarkedItem<AzureAdChange>(currentBookmarkedItem.Item, _bookmarkedItem.Bookmark);

            return currentBookmarkedItem;
        }

        /// <summary>
        /// Returns the first item the filter does not match, or the end marker whose Item is null.
        /// </summary>
        private BookmarkedItem<AzureAdChange> GetNextItem()
        {
            BookmarkedItem<AzureAdChange> bookmarkedItem;
            var isItemMatchedFilter = false;
            do
            {
                bookmarkedItem = _bookmarkBasedReader.Read();

                if (bookmarkedItem.Item != null)
                    isItemMatchedFilter = _filter(bookmarkedItem.Item);

            } while (isItemMatchedFilter && bookmarkedItem.Item != null);

            return bookmarkedItem;
        }
    }
}
