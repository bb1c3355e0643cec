/*
 * Reads a compressed snapshot file line by line, turns each line into an ADObject for the given
 * domain, and hands every parsed object to the injected counter. A missing or unnamed file is
 * skipped without any trace, while an empty file is traced as an error; in both cases the counter
 * receives nothing.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Licensing;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class SnapshotObjectReader
    {
        private readonly IAdObjectCounter m_adObjectCounter;

        public SnapshotObjectReader(IAdObjectCounter adObjectCounter)
        {
            m_adObjectCounter = adObjectCounter;
        }

        public void Read(string snapshotName, string domainName)
        {
            if (string.IsNullOrEmpty(snapshotName) || !File.Exists(snapshotName))
            {
                return;
            }

            var compressedFile = new CompressedFile(snapshotName);

            using (var streamReader = compressedFile.BeginUsingStreamReader())
            {
                // Peek returns a negative value when no character can be read, so a file with no
                // content stops here before any line is parsed.
                if (streamReader.Peek() < 0)
                {
                    Trace.TraceError("$Unable_to_open_Snapshot_file_Fault_Reason_empty_file$", snapshotName);

                    return;
                }

                Decompress(streamReader, domainName);
            }
        }

        private void Decompress(StreamReader compressedStream, string domainName)
        {
            for (var line = compressedStream.ReadLine(); line != null; line = compressedStream.ReadLine())
            {
                var adobject = new ADObject(line, domainName);

                adobject.FillFields();

                this.m_adObjectCounter.Process(adobject);
            }
        }
    }
}
