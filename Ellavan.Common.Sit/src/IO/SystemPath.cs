using System.IO;
using System.Reflection;

namespace Ellavan.Common.Sit.IO
{
    // Lost from the decompiled tree; written from its callers (060, 154) in the style of
    // Time/SystemDateTime.
    /// <summary>
    /// IPath over System.IO.Path.
    /// </summary>
    public class SystemPath : IPath
    {
        private static readonly SystemPath _instance = new SystemPath();

        public static SystemPath Instance
        {
            get { return _instance; }
        }

        public string GetFileName(string path) => Path.GetFileName(path);

        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public string Combine(params string[] paths) => Path.Combine(paths);

        public string Combine(string path1, string path2) => Path.Combine(path1, path2);

        public string GetExecutingAssemblyDirectory() => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    }
}
