/*
 * Finds dump files under a directory tree whose time, as reported by the time-file manager, lies
 * strictly inside a from/to window. GetDumps walks GetAllFiles, asks the manager for each file's
 * time, keeps matches and sorts them oldest first. Both methods are virtual, so subclasses can
 * replace the listing or the filtering.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace Ellavan.Auditing.Services
{
    public class DumpsFileInfoProvider : IDumpsFileInfoProvider
    {
        public DumpsFileInfoProvider(string directory, ITimeFileManager timeFileManager, System.DateTime from, System.DateTime to)
            : this(from, to)
        {
            this.directory = directory;
            this.timeFileManager = timeFileManager;
        }

        private DumpsFileInfoProvider(System.DateTime from, System.DateTime to)
        {
            this.from = from;
            this.to = to;
        }

        public virtual IEnumerable<DumpFileInfo> GetDumps() //filter by save time
        {
            var list = new List<DumpFileInfo>();
            System.DateTime tempDt;
            // Both bounds are converted to UTC before being compared with each file time, and the
            // comparisons are strict, so a file stamped exactly at from or at to is left out.
            var fromUniversal = from.ToUniversalTime();
            var toUniversal = to.ToUniversalTime();
            foreach (var filePath in GetAllFiles())
            {
                tempDt = timeFileManager.GetFileTime(filePath);
                if (tempDt > fromUniversal && tempDt < toUniversal)
                    list.Add(new DumpFileInfo { FilePath = filePath, FileTime = tempDt });
            }
            if (list.Count > 0)
                Trace.TraceInformation(string.Format("{0} files found between {1} and {2}",
                    list.Count, from, to));
            // Sorting by FileTime gives callers chronological order, whatever order the directory
            // enumeration returned.
            return list.OrderBy(info => info.FileTime);
        }

        public virtual IList<string> GetAllFiles()
        {
            // A missing directory yields an empty list instead of an exception; otherwise every
            // subdirectory is searched for files with the manager's extension.
            return !Directory.Exists(directory)
                ? new List<string>()
                : Directory.GetFiles(directory, "*." + timeFileManager.Extension, SearchOption.AllDirectories);
        }

        private readonly System.DateTime from;
        private readonly System.DateTime to;
        private readonly string directory;
        private readonly ITimeFileManager timeFileManager;
    }
}
