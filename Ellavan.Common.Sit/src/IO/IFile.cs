/*
 * File operations behind an interface: existence, delete, move, and opening as a read stream,
 * write stream or text reader.
 */
using System.IO;

namespace Ellavan.Common.Sit.IO
{
    public interface IFile
    {
        bool Exists(string path);

        void Delete(string path);

        Stream OpenRead(string path);

        Stream OpenWrite(string path);

        StreamReader OpenText(string path);

        void Move(string sourcePath, string targetPath);
    }
}
