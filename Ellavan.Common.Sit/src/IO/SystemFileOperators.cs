namespace Ellavan.Common.Sit.IO
{
    // Lost from the decompiled tree; written from its callers (060, 061, 062) in the style of
    // Time/SystemDateTime.
    /// <summary>
    /// The real file system's file, path, directory and stream operations together.
    /// </summary>
    public class SystemFileOperators : IFileOperators
    {
        private static readonly SystemFileOperators _instance = new SystemFileOperators();

        public static SystemFileOperators Instance
        {
            get { return _instance; }
        }

        public IFile File => SystemFile.Instance;

        public IPath Path => SystemPath.Instance;

        public IDirectory Directory => SystemDirectory.Instance;

        public IFileStreamCreator FileStreamCreator => SystemFileStreamCreator.Instance;
    }
}
