/*
 * Reads and writes the statistic set as a serialized list of records, kept in a main file and a
 * backup file. Load turns the list into a case-insensitive dictionary keyed by controller name.
 * LoadWithBackup falls back to the backup file when the main one cannot be read. Save first moves
 * the existing main file to the backup path and then writes the new list; on a write error it
 * copies the backup back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.EventCollector
{
    public class EventCollectionStatisticStorage
    {
        #region private

        private readonly string mainPath;
        private readonly string backupPath;
        private readonly ISerializer<List<DcEventCollectionStatistic>> dataSerializer;

        #endregion

        #region constructor

        public EventCollectionStatisticStorage(string mainPath, string backupPath, ISerializer<List<DcEventCollectionStatistic>> serializer)
        {
            this.mainPath = mainPath;
            this.backupPath = backupPath;
            this.dataSerializer = serializer;
        }

        #endregion

        #region private

        /// <summary>
        /// Each call opens a fresh storage for one path and passes FileShare.Read on for the open
        /// file.
        /// </summary>
        static IObjectStorage<List<DcEventCollectionStatistic>> CreateStorage(string path, ISerializer<List<DcEventCollectionStatistic>> dataSerializer)
        {
            return new SerializableObjectStorage<List<DcEventCollectionStatistic>>(path, dataSerializer, FileShare.Read);
        }

        #endregion

        #region public

        /// <summary>
        /// Only the dictionary's values are written; the keys are rebuilt from each record's
        /// DomainControllerName on load. For example, if main holds set A, A moves to the backup
        /// path and the new set B is written to main.
        /// </summary>
        public void Save(Dictionary<string, DcEventCollectionStatistic> eventCollectionStatistic)
        {
            FileHelper.MoveFileSafe(this.mainPath, this.backupPath);
            try
            {
                using (IObjectWriter<List<DcEventCollectionStatistic>> storage = CreateStorage(this.mainPath, this.dataSerializer))
                {
                    storage.Write(eventCollectionStatistic.Values.ToList());
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("EventCollectionStatisticStorage.Save error, save to the main file {0}: {1}", mainPath, e);
                System.Diagnostics.Trace.TraceError($"EventCollectionStatisticStorage.Save error, recovery from the backup file {backupPath} start");
                // Restores the main file from the backup made just above, before the exception
                // reaches the caller.
                FileHelper.CopyFileSafe(this.backupPath, this.mainPath);
                throw;
            }
        }

        public Dictionary<string, DcEventCollectionStatistic> Load()
        {
            return Load(this.mainPath, this.dataSerializer);
        }

        /// <summary>
        /// Any exception from the main file, including a missing file, triggers the backup read. An
        /// exception from the backup read reaches the caller, and LockedUpdate relies on this to
        /// tell a missing file from one that fails to load.
        /// </summary>
        public Dictionary<string, DcEventCollectionStatistic> LoadWithBackup()
        {
            try
            {
                return this.Load();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"EventCollectionStatisticStorage.LoadWithBackup error - load from the main file {mainPath}: {ex}");
                System.Diagnostics.Trace.TraceInformation($"EventCollectionStatisticStorage.LoadWithBackup error - load from the backup file {backupPath}");
                return Load(this.backupPath, this.dataSerializer);
            }
        }

        /// <summary>
        /// When a name appears twice in the file, the first record is kept and the later ones are
        /// traced. Names that differ only in case count as duplicates because of the comparer:
        /// "DC1" followed by "dc1" keeps "DC1".
        /// </summary>
        public static Dictionary<string, DcEventCollectionStatistic> Load(string path, ISerializer<List<DcEventCollectionStatistic>> serializer)
        {
            Dictionary<string, DcEventCollectionStatistic> ret = CreateEmptyStatistic();

            using (IObjectReader<List<DcEventCollectionStatistic>> eventStatistic = CreateStorage(path, serializer))
            {
                foreach (DcEventCollectionStatistic p in eventStatistic.Read())
                {
                    if (!ret.ContainsKey(p.DomainControllerName))
                        ret.Add(p.DomainControllerName, p);
                    else
                        System.Diagnostics.Trace.TraceError("EventCollectionStatisticStorage.Load error: duplicate key '{0}' for file {1}. Source Event Log will be rescanned by Ellavan Auditor for ARE mode. For others 2 mode duplicate key number will be incremented", p.DomainControllerName, path);
                }
            }
            return ret;
        }

        /// <summary>
        /// OrdinalIgnoreCase makes controller lookups and duplicate checks case-insensitive in
        /// every set built here.
        /// </summary>
        public static Dictionary<string, DcEventCollectionStatistic> CreateEmptyStatistic()
        {
            return new Dictionary<string, DcEventCollectionStatistic>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

    }
}
