/*
 * Bundles the file, path, directory and stream-creator abstractions into one dependency.
 */
namespace Ellavan.Common.Sit.IO
{
    public interface IFileOperators
    {
        IFile File { get; }

        IPath Path { get; }

        IDirectory Directory { get; }

        IFileStreamCreator FileStreamCreator { get; }
    }
}
