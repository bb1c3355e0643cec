using Ellavan.Common.Sit.IO;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.Common.Sit.Configuration.Reader
{
    /// <summary>
    /// Enumerates the lines of the file, leaving out empty lines and lines starting with '#'. The
    /// file is opened anew on each enumeration.
    /// </summary>
    public class OmitFileReader:IEnumerable<string>
    {
        #region IEnumerable<string> implamentation

        public IEnumerator<string> GetEnumerator()
        {
            // File stays open only while enumeration runs; the using block closes it when
            // enumeration ends or the enumerator is disposed.
            using (StreamReader stream = file.OpenText(filename))
            {
                string line;
                do
                {
                    line = stream.ReadLine();

                    // Covers end of file too: the null line at the end is skipped here, and the
                    // loop condition then stops.
                    if (string.IsNullOrEmpty(line) || line[0] == '#') continue;

                    yield return line;
                }
                while (line != null);
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
        #region Constructor

        public OmitFileReader(string filename, IFile file = null)
        {
            this.filename = Throw.IfNullOrEmptyElseReturn(filename, global::v.cv(632062464));
            // Without an injected IFile the real file system is used; tests can pass their own.
            this.file = file ?? SystemFile.Instance;
        }
        #endregion
        #region Private fields

        private readonly IFile file;
        private readonly string filename;
        #endregion
    }
}
