namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Represents a bookmark for state of reader or writer.
    /// </summary>
    public class Bookmark
    {
        private long _position;

        /// <summary>
        /// A stream position that nothing changes after construction.
        /// </summary>
        public Bookmark(long position)
        {
            SetPosition(position);
        }

        public long Position => _position;

        private void SetPosition(long value)
        {
            _position = value;
        }
    }
}
