/*
 * Streams deserialized items from each dump file the provider returns, one file after another, in
 * the provider's order. The file list is fetched on first enumeration and cached, and CurrentDump
 * records which file the items now being yielded come from.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    public class DumpsReader<T>
    {
        private readonly IDumpsFileInfoProvider dumpProvider;
        /// <summary>
        /// Null until Dumps is first read; after that it holds the cached list, so later ReadItems
        /// calls reuse the same files without asking the provider again.
        /// </summary>
        private List<DumpFileInfo> dumps;

        public DumpsReader(ISerializer<T> serializer, IDumpsFileInfoProvider dumpProvider)
        {
            Serializer = serializer;
            this.dumpProvider = dumpProvider;
        }

        public ISerializer<T> Serializer { get; private set; }

        private IEnumerable<DumpFileInfo> Dumps
        {
            get
            {
                if (dumps == null)
                {
                    dumps = dumpProvider.GetDumps().ToList();
                    if (dumps.Count > 0)
                    {
                        TraceHelper.TraceVerbose("[DUMPS READER] Files:");
                        foreach (var dumpFileInfo in dumps)
                            TraceHelper.TraceVerbose(dumpFileInfo.FilePath);
                    }
                }
                return dumps;
            }
        }

        public DumpFileInfo CurrentDump { get; private set; }

        public IEnumerable<T> ReadItems()
        {
            foreach (var dump in Dumps)
            {
                Trace.TraceInformation("Open dump: '" + dump.FilePath + "'.");
                // Set before the file is read, so a caller consuming the lazy sequence can see
                // which dump the following items belong to.
                CurrentDump = dump;
                DumpFileReader<T> dumpFileReader = new DumpFileReader<T>(Serializer);
                foreach (T obj in dumpFileReader.ReadItems(dump.FilePath))
                    yield return obj;
            }
        }
    }
}
