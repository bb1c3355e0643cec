using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ellavan.ADA.Common.EventCollector
{
    /// <summary>
    /// Written from its caller (DomainEventLogCollector2): the per-controller copy statistics of a
    /// domain's event collection, kept in one file in the domain's collection folder between runs.
    /// </summary>
    public class StatisticsStore
    {
        private const string FileName = "DcCopyStatistics.dat";
        private readonly string _filePath;

        public StatisticsStore(string folder)
        {
            _filePath = Path.Combine(folder, FileName);
        }

        /// <summary>False (with an empty list) when nothing was saved yet or the file cannot be read.</summary>
        public bool LoadStats(out List<DcFileCopyStats> stats)
        {
            stats = new List<DcFileCopyStats>();
            if (!File.Exists(_filePath))
                return false;
            try
            {
                using (var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    stats = (List<DcFileCopyStats>)new BinaryFormatter().Deserialize(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Collection statistics {0} not read: {1}", _filePath, ex.Message);
                return false;
            }
        }

        public void SaveStats(List<DcFileCopyStats> stats)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                using (var stream = new FileStream(_filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    new BinaryFormatter().Serialize(stream, stats);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Collection statistics {0} not saved: {1}", _filePath, ex.Message);
            }
        }
    }
}
