/*
 * Builds a subdirectory path under a repository root and makes sure that directory exists on disk
 * before returning the path, so callers can write into it straight away.
 */
using System.IO;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.Common.Repository
{
    public static class CommonDirectoryMethods
    {
        public static string GetDirectoryName(this string repositoryPath, string constName)
        {
            string result;
            PrepareDirectory(result = Path.Combine(repositoryPath, constName));
            return result;
        }

        public static void PrepareDirectory(string directoryName)
        {
            if (!Directory.Exists(directoryName))
                DirectoryHelper.CreateDirectory(directoryName);
        }
    }
}
