/*
 * Directory operations behind an interface: existence, delete (optionally recursive), create,
 * move, and listing of files and subdirectories.
 */
namespace Ellavan.Common.Sit.IO
{
    public interface IDirectory
    {
        bool Exists(string path);

        void Delete(string path, bool recursive);

        void CreateDirectory(string path);

        void Move(string sourcePath, string targetPath);

        string[] GetFiles(string path);

        string[] GetDirectories(string path);
    }
}
