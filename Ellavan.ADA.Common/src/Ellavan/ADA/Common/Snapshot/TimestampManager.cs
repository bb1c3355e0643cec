/*
 * Loads GUID-to-timestamp entries from two file-backed collections on the first access to
 * Timestamps and caches the merged dictionary until disposal. Entries in the second file win; an
 * entry from the first file is added only for a GUID not already present. Disposal drops the
 * cached dictionary and runs a generation-0 collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Snapshot
{
    public class TimestampManager : IDisposable
    {
        private FileBasedCollection m_ts1FbCollection;
        private FileBasedCollection m_ts2FbCollection;
        private Dictionary<Guid, DateTime> m_timestamps;
        private bool m_isDisposed;

        public TimestampManager(string ts1FileName, string ts2FileName)
        {
            m_ts1FbCollection = new FileBasedCollection(ts1FileName);
            m_ts2FbCollection = new FileBasedCollection(ts2FileName);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !m_isDisposed)
            {
                m_timestamps = null;
                System.GC.Collect(0);
                m_isDisposed = true;
            }
        }

        public IDictionary<Guid, DateTime> Timestamps
        {
            get
            {
                // The files are read only when the dictionary has not been built yet or has been
                // cleared by Dispose.
                if (m_timestamps == null)
                {
                    ReadTimestamps();
                }

                return m_timestamps;
            }
        }

        private void ReadTimestamps()
        {
            m_timestamps = new Dictionary<Guid, DateTime>();

            try
            {
                // Entries from the second file are loaded first and take precedence; a duplicate
                // GUID or an unreadable entry within it is skipped with a warning.
                foreach (var entry in m_ts2FbCollection)
                {
                    try
                    {
                        ParseTsString(entry, out var guid, out var dt);

                        if (guid == Guid.Empty) continue;
                        m_timestamps.Add(guid, dt);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("$Error_parsing_timestamps$ {0}", ex);
                    }
                }

                // Unlike the loop above, this loop has no handler for each entry, so a failing
                // entry ends it through the outer catch, keeping whatever was loaded before the
                // failure.
                foreach (var entry in m_ts1FbCollection)
                {
                    ParseTsString(entry, out var guid, out var dt);
                    if (guid != Guid.Empty && !m_timestamps.ContainsKey(guid))
                    {
                        m_timestamps.Add(guid, dt);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("$Error_parsing_timestamps$ {0}", ex);
            }
        }

        /// <summary>
        /// Expects "guid:date" text: the part before the first ':' is the GUID, and the part up to
        /// the next ':' goes to ParseDateTimeEx. Empty text or a date that parses to
        /// DateTime.MinValue leaves Guid.Empty, which both loops skip. Text with no ':' throws
        /// IndexOutOfRangeException at parts[1].
        /// </summary>
        private void ParseTsString(string tsString, out Guid guid, out DateTime dateTime)
        {
            guid = Guid.Empty;
            dateTime = DateTime.MinValue;

            if (!string.IsNullOrEmpty(tsString))
            {
                var parts = tsString.Split(new[] {':'});

                dateTime = ADSnapshot.ParseDateTimeEx(parts[1]);
                if (dateTime != DateTime.MinValue)
                {
                    guid = new Guid(parts[0].Trim());
                    // ToUniversalTime treats a value of unspecified kind as local time.
                    dateTime = dateTime.ToUniversalTime();
                }
            }
        }
    }
}
