using System.IO;

namespace Ellavan.ADA.Common.IO
{
    /// <summary>
    /// Written from its callers (the repository, list, schema and snapshot code): folder helpers.
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>Creates the folder and any missing parents; an existing folder is left as it is.</summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>Deletes every file and subfolder in the folder, keeping the folder; a missing folder is created.</summary>
        public static void Empty(string path)
        {
            var directory = Directory.CreateDirectory(path);
            foreach (var file in directory.GetFiles())
                file.Delete();
            foreach (var subdirectory in directory.GetDirectories())
                subdirectory.Delete(true);
        }
    }
}
