// Written from their callers in 126 (the Teams report task makes its folders and takes a report
// file's folder; DatabaseFacade asks whether any item failed): small file and collection helpers.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellavan.Spa.Common
{
    public static partial class FileUtils
    {
        /// <summary>Creates the folder (and its parents); an existing one is fine when ignoreIfExists, else it throws.</summary>
        public static void CreateDirectory(string path, bool ignoreIfExists)
        {
            if (Directory.Exists(path))
            {
                if (ignoreIfExists)
                    return;
                throw new IOException("The directory already exists: " + path);
            }
            Directory.CreateDirectory(path);
        }

        public static string GetParentDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }
    }

    public static partial class CollectionExtensions
    {
        public static bool AnyItem<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }
    }
}
