/*
 * Exposes a file as a re-enumerable sequence of text lines by handing out a fresh
 * FileBasedEnumerator for each enumeration. It keeps only the file name and encoding, so nothing
 * is opened until iteration begins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.ADA.Common.Snapshot
{
    public class FileBasedCollection : IEnumerable<string>
    {
        private string _fileName;
        private Encoding _encoding;

        public FileBasedCollection(string fileName,Encoding encoding)
        {
            _fileName = fileName; 
            _encoding = encoding;
        }

        /// <summary>Lines read as UTF-8.</summary>
        public FileBasedCollection(string fileName)
            : this(fileName, Encoding.UTF8)
        {
        }

        #region IEnumerable<string> Members
        public IEnumerator<string> GetEnumerator()
        {
            // Each call opens its own reader, so two loops over the same collection read the file
            // independently.
            return new FileBasedEnumerator(_fileName, _encoding);
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
