using System.IO;

namespace Ellavan.Common.Sit.IO
{
    // Lost from the decompiled tree; written from its callers (060) in the style of
    // Time/SystemDateTime.
    /// <summary>
    /// IDirectory over the real file system.
    /// </summary>
    public class SystemDirectory : IDirectory
    {
        private static readonly SystemDirectory _instance = new SystemDirectory();

        public static SystemDirectory Instance
        {
            get { return _instance; }
        }

        public bool Exists(string path) => Directory.Exists(path);

        public void Delete(string path, bool recursive) => Directory.Delete(path, recursive);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void Move(string sourcePath, string targetPath) => Directory.Move(sourcePath, targetPath);

        public string[] GetFiles(string path) => Directory.GetFiles(path);

        public string[] GetDirectories(string path) => Directory.GetDirectories(path);
    }
}
