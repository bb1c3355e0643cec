/*
 * Reads a file one line at a time through CompressedFile. The reader is opened lazily by the first
 * MoveNext, which calls Reset. Each later MoveNext pulls the next line into Current. Dispose
 * closes whatever reader is open.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class FileBasedEnumerator : IEnumerator<string>
    {
        private string _fileName;
        private StreamReader _reader;
        private bool _disposed;
        /// <summary>
        /// Holds the most recently read line. It is null until MoveNext first returns true.
        /// </summary>
        private string _current;
        private Encoding _encoding;

        public FileBasedEnumerator(string fileName, Encoding encoding)
        {
            _fileName = fileName;
            _encoding = encoding;
        }
        #region IEnumerator<string> Members
        public string Current
        {
            get { return _current; }
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this._disposed)
            {
                if (this._reader != null)
                {
                    // Runs only once, because the flag below is set after the first disposal.
                    this._reader.Close();
                }
                 this._disposed = true;
            }
        }
        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return Current; ; }
        }

        public bool MoveNext()
        {
            // On the first call no reader exists yet, so Reset opens the file at its start.
            if (_reader == null)
            {
                Reset();
            }
            
            // The end-of-stream check is made before reading, so an empty file makes the first
            // call return false with Current still null.
            bool eof = _reader.EndOfStream;
            
            if (!eof)
            {
                _current = _reader.ReadLine();
            }

            return !eof;
        }

        public void Reset()
        {

            // Builds a new reader that starts from the beginning of the file each time it is
            // called.
            _reader = new CompressedFile(_fileName).BeginUsingStreamReader(_encoding);
            
        }

        #endregion
    }
}
