using System.Collections.Generic;

namespace Ellavan.ADA.Common.IO
{
    /// <summary>
    /// GetRecentItems quick buffering peocedure 
    /// that can be implemented using different approach
    /// </summary>
    public interface IBuffer<T>
    {
        /// <summary>
        /// Initialize reading context obect that can be used to manupulat internal buffer
        /// </summary>
        IBufferContext<T> CreateBufferContext(string contextName);


        /// <summary>
        /// Store enumerable item in thr buffer
        /// </summary>
        void Write(IEnumerable<T> items);
        
        /// <summary>
        /// Removes the stored items; contexts from CreateBufferContext read from this same buffer.
        /// </summary>
        void Clear();

        /// <summary>
        /// Number of stored items (026's TransactionHandler traces it after each write).
        /// </summary>
        long Count();
    }
}
