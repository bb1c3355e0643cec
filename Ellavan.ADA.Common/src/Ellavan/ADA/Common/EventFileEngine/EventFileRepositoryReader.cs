/*
 * Lists the full paths of event log files named "ADEvents_*.evt" in the top level of a repository
 * folder. Files of 32 bytes or less are skipped, and each remaining file is wrapped in an
 * EllaVanEventFile and kept only if the supplied filter accepts it.
 */
using System.Collections.Generic;
using System.IO;

namespace Ellavan.ADA.Common.EventFileEngine
{
    /// <summary>
    /// Resource access to a repository of event log files.
    /// </summary>
    public class EventFileRepositoryReader
    {
        public static IList<string> GetEventLogFiles(string repositoryPath, IFilter<EllaVanEventFile> filter)
        {
            List<string> eventLogFiles;

            var directoryInfo = new DirectoryInfo(repositoryPath);
            // Search for the event log files placed in the log folder
            FileInfo[] files = directoryInfo.GetFiles("ADEvents_*.evt", SearchOption.TopDirectoryOnly);

            eventLogFiles = new List<string>();
            foreach (var file in files)
            {
                if (IsInsignificantFile(file))
                    continue;

                var fullPath = Path.Combine(repositoryPath, file.Name);

                EllaVanEventFile eventFile = new EllaVanEventFile(fullPath);
                // The filter is called once per remaining file, so any side effects it has run per
                // file.
                if ( filter.Filter(eventFile) )
                    eventLogFiles.Add(fullPath);
            }

            return eventLogFiles;
        }

        private static bool IsInsignificantFile(FileInfo fileInfo)
        {
            bool insignificant;
            
            try
            {
                // A 32-byte file counts as insignificant.
                insignificant = fileInfo.Exists && fileInfo.Length <= 32L;
            }
            catch (FileNotFoundException)
            {
                // A file that vanishes while being measured stays significant and is still handed
                // to the filter.
                insignificant = false;
            }
            return insignificant;
        }
    }
}
