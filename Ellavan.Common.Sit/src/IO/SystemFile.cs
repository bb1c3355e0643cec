using System.IO;

namespace Ellavan.Common.Sit.IO
{
    // Lost from the decompiled tree; written from its callers (057, 060, 062, 154) in the style of
    // Time/SystemDateTime.
    /// <summary>
    /// IFile over the real file system.
    /// </summary>
    public class SystemFile : IFile
    {
        private static readonly SystemFile _instance = new SystemFile();

        public static SystemFile Instance
        {
            get { return _instance; }
        }

        public bool Exists(string path) => File.Exists(path);

        public void Delete(string path) => File.Delete(path);

        public Stream OpenRead(string path) => File.OpenRead(path);

        public Stream OpenWrite(string path) => File.OpenWrite(path);

        public StreamReader OpenText(string path) => File.OpenText(path);

        public void Move(string sourcePath, string targetPath) => File.Move(sourcePath, targetPath);
    }
}
