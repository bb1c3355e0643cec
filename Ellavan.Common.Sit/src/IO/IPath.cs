/*
 * Path helpers: file and directory names, combining parts, and the executing assembly's directory.
 */
namespace Ellavan.Common.Sit.IO
{
    public interface IPath
    {
        string GetFileName(string path);

        string GetDirectoryName(string path);

        string Combine(params string[] paths);

        string Combine(string path1, string path2);

        string GetExecutingAssemblyDirectory();
    }
}
