/*
 * Loads a compressed snapshot into memory: the first archive entry is read as UTF-16 text line by
 * line, and each non-empty line that is not meta-info becomes a CRVMObject, grouped in a Hashtable
 * keyed by object type whose values are dictionaries keyed by object id.
 */
using Ellavan.Common.Compression;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Ellavan.Vma.SitProcessing.Snapshot
{

    public class SnapshotReader
    {
        public static (string target, Hashtable tables) ReadSnapshot(string snapshotFileName, CancellationToken cancellationToken, Action<string> healthProvider = null)
        {
            Hashtable hashtable = new Hashtable();
            string target = null;
            using (var fileStream = new ZipArchiveStream(snapshotFileName, CompressionMode.Decompress, true))
            using (var streamReader = new StreamReader(fileStream, Encoding.Unicode))
            {
                // The archive must be positioned on its first entry before the reader pulls text,
                // and only that entry is read.
                fileStream.GetNextEntry();
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string line = streamReader.ReadLine()?.Trim();
                    if (line == String.Empty) continue;
                    // Trim runs through the null-conditional, so end of stream yields null and
                    // ends the loop, while whitespace-only lines become empty and are skipped.
                    if (line == null) break;

                    if (line.TrimStart().StartsWith(SnapshotHelper.GetMetaInfoPrefix()))
                    {
                        // Only the first meta-info line sets the target.
                        target = target ?? SnapshotHelper.GetTarget(line);
                        continue;
                    }

                    var crv = new CRVMObject(line);
                    crv.FillFields();
                    // Objects that fail to parse are traced with their path and left out.
                    if (crv.IsFailedObject)
                    {
                        TraceHelper.TraceVerbose("or|nᜫ‫‪da(SpYE" + crv.m_strObjectPath + "')");
                        continue;
                    }

                    if (!(hashtable[crv.Type] is Dictionary<string, CRVMObject> table))
                        hashtable[crv.Type] = table = new Dictionary<string, CRVMObject>();
                    // A repeated id within a type keeps the first object read.
                    if (!table.ContainsKey(crv.Id))
                        table.Add(crv.Id, crv);
                }
            }
            return (target, hashtable);
        }
    }
}
