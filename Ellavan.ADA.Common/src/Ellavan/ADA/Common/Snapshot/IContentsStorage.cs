using System;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Represents storage for variable-length contents and allows to store it at
    /// predefined memory positions.
    /// </summary>
    public interface IContentsStorage
    {
        /// <summary>
        /// Appends contents as a single string to the storage.
        /// </summary>
        /// <param name="contents">String to be appended.</param>
        void Append(string contents, long position);

        /// <summary>
        /// Clears all storage contents.
        /// </summary>
        void Clear();
    }
}
