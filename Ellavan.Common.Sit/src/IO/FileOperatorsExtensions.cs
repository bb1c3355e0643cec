namespace Ellavan.Common.Sit.IO
{
    // Lost from the decompiled tree; written from its callers (056 ItemSnapshotCollectorHost).
    /// <summary>
    /// Delete and move that do nothing when the source is not there.
    /// </summary>
    public static class FileOperatorsExtensions
    {
        public static void DeleteIfExists(this IFile file, string path)
        {
            if (file.Exists(path))
            {
                file.Delete(path);
            }
        }

        public static void MoveIfExists(this IFile file, string sourcePath, string targetPath)
        {
            if (file.Exists(sourcePath))
            {
                file.Move(sourcePath, targetPath);
            }
        }

        public static void DeleteIfExists(this IDirectory directory, string path, bool recursive)
        {
            if (directory.Exists(path))
            {
                directory.Delete(path, recursive);
            }
        }

        public static void MoveIfExists(this IDirectory directory, string sourcePath, string targetPath)
        {
            if (directory.Exists(sourcePath))
            {
                directory.Move(sourcePath, targetPath);
            }
        }
    }
}
