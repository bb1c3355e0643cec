namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Represents a 'marked' item framed by IBookmarkBasedReader methods.
    /// </summary>
    public class BookmarkedItem<T>
    {
        private T _item;
        private Bookmark _bookmark;

        /// <summary>
        /// Pairs an item with the stream position taken before it was read. Restoring a reader to
        /// Bookmark makes the next ReadItem return the same item again.
        /// </summary>
        public BookmarkedItem(T item, Bookmark bookmark)
        {
            SetItemImpl(item);
            SetBookmarkImpl(bookmark);
        }

        /// <summary>
        /// Item from current position. This item will not be changed by subsequent
        /// invocations of ReadItem methods. However, after restoring reader by 
        /// this.Bookmark, reader.ReadItem() will return this item once again.
        /// </summary>
        public T Item => _item;

        private void SetItemImpl(T value)
        {
            _item = value;
        }

        /// <summary>
        /// Represents position of the stream before the item has been read.
        /// </summary>
        public Bookmark Bookmark => _bookmark;

        private void SetBookmarkImpl(Bookmark value)
        {
            _bookmark = value;
        }
    }
}
