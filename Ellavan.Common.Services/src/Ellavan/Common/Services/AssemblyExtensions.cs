/*
 * Derives an assembly's file path by parsing its CodeBase URI and unescaping percent-encoded
 * characters such as %20; Location returns that path's directory.
 */
using System.IO;
using System.Reflection;

namespace Ellavan.Common.Services
{
    public static class AssemblyExtensions
    {
        public static string Location(this Assembly assembly)
        {
            return System.IO.Path.GetDirectoryName(assembly.Path());
        }

        public static string Path(this Assembly assembly)
        {
            var uri = new System.UriBuilder(assembly.CodeBase);
            return System.Uri.UnescapeDataString(uri.Path);
        }
    }
}
