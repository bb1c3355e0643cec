using System.IO;

namespace Ellavan.Common.Sit.IO
{
    // Lost from the decompiled tree; written from its callers (060) in the style of
    // Time/SystemDateTime.
    /// <summary>
    /// IFileStreamCreator that opens a FileStream.
    /// </summary>
    public class SystemFileStreamCreator : IFileStreamCreator
    {
        private static readonly SystemFileStreamCreator _instance = new SystemFileStreamCreator();

        public static SystemFileStreamCreator Instance
        {
            get { return _instance; }
        }

        public Stream Create(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            return new FileStream(path, mode, access, share, bufferSize, options);
        }
    }
}
