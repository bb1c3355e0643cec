// Part of Ellavan.SQLA.Library, missing from the tree and written from its caller (152 TraceCollector): the
// trace log folder set for an instance, read from PathsToTraceLogs.txt beside this assembly, one
// "server|folder" a line. An instance with no line gets null, and the trace then asks the server.
using System;
using System.Collections.Generic;
using System.IO;

namespace Ellavan.SQLA.Library.TxtConfig
{
    public class PathsToTraceLogs
    {
        private readonly Dictionary<string, string> _paths = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public PathsToTraceLogs()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(PathsToTraceLogs).Assembly.Location) ?? string.Empty, "PathsToTraceLogs.txt");
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                int sep = line.IndexOf('|');
                if (sep > 0)
                    _paths[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
            }
        }

        public string GetPathByServer(string serverName)
        {
            return serverName != null && _paths.TryGetValue(serverName, out string path) ? path : null;
        }
    }
}
