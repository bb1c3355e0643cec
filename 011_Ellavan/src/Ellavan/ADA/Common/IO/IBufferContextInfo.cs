namespace Ellavan.ADA.Common.IO
{
    public interface IBufferContextInfo
    {
        /// <summary>
        /// Read-write, so the bookmark can be set as well as read.
        /// </summary>
        BufferBookmark Bookmark
        {
            get;
            set;
        }
    }

   
}
