/*
 * Opens a Stream from the full set of FileStream-style mode, access, share, buffer size and option
 * arguments.
 */
using System.IO;

namespace Ellavan.Common.Sit.IO
{
    public interface IFileStreamCreator
    {
        Stream Create(
            string path,
            FileMode mode,
            FileAccess access,
            FileShare share,
            int bufferSize,
            FileOptions options);
    }
}
