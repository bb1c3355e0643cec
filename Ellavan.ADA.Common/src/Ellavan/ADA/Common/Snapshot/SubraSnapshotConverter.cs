/*
 * Reads one fixed snapshot file twice and writes a copy in which lines carrying a primaryGroupID
 * get extra text appended. The first pass fills a cache that maps each primaryGroupID value to the
 * GUID and SID of an object holding that value. The second pass looks up every ID a line lists and
 * appends the matches. ProcessSnapshots runs PrepareCache first, since lookups against an empty
 * cache append nothing. Counters persist across calls on one instance and drive periodic progress
 * traces.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Ellavan.ADA.Common.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Snapshot
{
    public class SubraSnapshotConverter
    {
        /// <summary>
        /// Keyed by the primaryGroupID string exactly as stored in the snapshot, so lookups match
        /// only on identical text.
        /// </summary>
        private readonly Dictionary<string, TrusteeKey> _prisidCache;
        private int _prisidNotFound;
        private int _processed;

        public SubraSnapshotConverter()
        {
            _prisidCache = new Dictionary<string, TrusteeKey>();
        }

        public void ProcessSnapshots()
        {
            var snapshotName = "C:\\snapshot2.txt";

            PrepareCache(snapshotName);
            ProcessSnapshot(snapshotName);
        }

        private void ProcessSnapshot(string snapshotName)
        {
            var compressedStream = OpenCompressedStream(snapshotName);

            using (var sr = new PositionableStreamReader(compressedStream, FileStreamHelper.DetectEncoding(compressedStream), false))
            {
                var count = 0;

                var line = string.Empty;

                // The output goes beside the input with "_primsids" inserted before the extension,
                // so "a.txt" becomes "a_primsids.txt".
                string newName = Path.GetFileNameWithoutExtension(snapshotName) + "_primsids" + Path.GetExtension(snapshotName);
                newName = Path.Combine(Path.GetDirectoryName(snapshotName), newName);

                // FileMode.Append adds to any existing output, so a second run writes a second
                // copy of all lines after the first rather than replacing it.
                using (var streamWriter = new StreamWriter(File.Open(newName, FileMode.Append)))
                {
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        ++count;

                        if (count % 10000 == 0)
                        {
                            Trace.TraceInformation("$Processed_lines$", count);
                        }

                        var fo = new ADObject(line, "<domainName>");

                        fo.FillFields();

                        // Lines without the property are written unchanged, as are lines where
                        // none of the listed IDs is in the cache.
                        if (fo.m_arrProps != null && fo.m_arrProps.Count > 0 && fo.m_arrProps.ContainsKey("primaryGroupID"))
                        {
                            ADProp prop = (ADProp)fo.m_arrProps["primaryGroupID"];

                            string primaryGroup;
                            if (GetPrimaryGroup(prop.m_value, out primaryGroup))
                            {
                                line = line + primaryGroup;
                            }
                        }

                        streamWriter.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the property value on ';' and appends one formatted entry for each ID found in
        /// the cache, each ending in ';'. The starting text ends with "__", so if the result still
        /// ends that way, no ID matched and false is returned; otherwise the final ';' is trimmed
        /// and "__" is added. For example, "513;514" with only 513 cached yields the starting text,
        /// one entry, then "__".
        /// </summary>
        private bool GetPrimaryGroup(string @string, out string primaryGroup)
        {
            string primaryGroupId = default(string);
            primaryGroup = "Processed_all_domain_group_ids__";

            foreach (var item in @string.Split(';').ToList())
            {
                primaryGroupId = item;

                // _processed counts every ID examined across all lines, not lines, and traces
                // progress every 10,000 IDs.
                ++_processed;
                if (_processed % 10000 == 0)
                {
                    Trace.TraceInformation("$Processed_prisids$", _processed);
                }

                TrusteeKey schema;
                if (_prisidCache.TryGetValue(primaryGroupId, out schema))
                {
                    primaryGroup += string.Format("domain={0}, guid={1};", schema.ObjectGuid.ToString("B"), schema.Sid);
                }
                else
                {
                    ++_prisidNotFound;

                    if (_prisidNotFound % 10000 == 0)
                    {
                        Trace.TraceInformation("$Prisids_not_found$", _prisidNotFound);
                    }
                }
            }

            if (primaryGroup.EndsWith("__"))
            {
                return false;
            }

            primaryGroup = primaryGroup.TrimEnd(';');
            primaryGroup = primaryGroup + "__";

            return true;
        }

        /// <summary>
        /// Scans the snapshot once and, for each object with a GUID and properties that has both an
        /// objectSid and a primaryGroupID, caches its GUID and SID under that primaryGroupID value.
        /// </summary>
        private void PrepareCache(string snapshotName)
        {
            var compressedStream = OpenCompressedStream(snapshotName);

            using (var sr = new PositionableStreamReader(compressedStream, FileStreamHelper.DetectEncoding(compressedStream), false))
            {
                var count = 0;

                while (!sr.EndOfStream)
                {
                    var fo = new ADObject(sr.ReadLine(), "<domainName>");

                    fo.FillFields();

                    ++count;

                    if (count % 1000 == 0)
                    {
                        Trace.TraceInformation("$Processed_lines$", count);
                    }

                    if (!string.IsNullOrEmpty(fo.m_guid) && fo.m_arrProps != null && fo.m_arrProps.Count > 0)
                    {
                        // The GUID text is parsed directly, so a value that is not a valid GUID
                        // throws FormatException, which is not caught here and ends the whole run.
                        TrusteeKey schema = new TrusteeKey
                        {
                            ObjectGuid = new System.Guid(fo.m_guid),
                        };

                        var primaryId = string.Empty;
                        var isValid = false;
                        var isValidSid = false;

                        foreach (System.Collections.DictionaryEntry val in fo.m_arrProps)
                        {
                            var prop = (ADProp)val.Value;

                            if (prop.m_name.Equals("objectSid"))
                            {
                                schema.Sid = new SecurityIdentifier(SidHelper.GetSnapshotSidBytes(prop.m_value), 0);
                                isValid = true;
                            }
                            else if (prop.m_name.Equals("primaryGroupID"))
                            {
                                primaryId = prop.m_value;
                                isValidSid = true;
                            }
                        }

                        if (isValid & isValidSid)
                        {
                            // A later object with the same primary group ID replaces the earlier entry.
                            _prisidCache[primaryId] = schema;
                        }

                        isValid = false;
                        isValidSid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each call opens a new stream on the file, so the two passes each read from the start.
        /// </summary>
        private static FileStream OpenCompressedStream(string name)
        {
            var archive = new CompressedFile(name);
            return archive.BeginUsingStream();
        }
    }
}
