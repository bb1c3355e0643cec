/*
 * Joins several pocket readers into one. It yields every item of each reader in the order the
 * readers were given, and skips null readers on both Load and Release.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    public class CompositePocketReader<T> : IPocketReader<T>
    {
        readonly List<IPocketReader<T>> _readers = new List<IPocketReader<T>>();
        
        public CompositePocketReader(IEnumerable<IPocketReader<T>> pocketReaders)
        {
            // The readers are copied into this class's own list, so later changes to the passed
            // sequence are not seen.
            _readers.AddRange(pocketReaders);
        }
        
        /// <summary>
        /// Lazy: a reader's Load is called only when enumeration reaches that reader.
        /// </summary>
        public IEnumerable<T> Load()
        {
            foreach (var reader in _readers)
            {
                if (reader == null)
                    continue;
                foreach (var v in reader.Load())
                {
                    yield return v;
                }
            }
        }
        

        public void Release()
        {
            foreach (var reader in _readers)
            {
                reader?.Release();
            }
        }
    }
}
