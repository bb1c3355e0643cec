using System;

namespace Ellavan.ADA.Common.IO
{
    /// <summary>
    /// Buffer reading context. Stores reading position and manages context lifetime. 
    /// </summary>
    public interface IBufferContext<T> : IDisposable
    {
        /// <summary>
        /// Read next record from buffer
        /// </summary>
        Ellavan.Common.Services.IO.BookmarkedItem<T> Read();

        /// <summary>
        /// Check this before Read to detect that no more records remain in this context.
        /// </summary>
        bool EndOfContext
        {
            get;
        }

        void Reset();

        /// <summary>
        /// Takes a Bookmark, the same type that IBufferContextInfo.Bookmark exposes.
        /// </summary>
        void Commit(Ellavan.Common.Services.IO.Bookmark bookmark);

    }
}
