/*
 * Builds lookup maps over every AD summary dump file in the repository, one map keyed by object
 * Guid and one by object path. Each dump contributes one map, read from its own map storage. The
 * per-file maps are joined into one composite map. A dump that fails to load is traced and
 * skipped, so the result covers only the dumps that opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Repository.Dumps.AD.Summary;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class AdSummaryDumpsMapFactory
    {
        private readonly Repository _repository;
        private IDataMap<Guid, ADChangeElem> _guidMap;

        public AdSummaryDumpsMapFactory(Repository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Opens the Guid-keyed map of each dump through the same storage helper
        /// AdSummaryMapedDumpWriterFactory uses when writing, so reader and writer agree on the
        /// storage name.
        /// </summary>
        public IDataMap<Guid, ADChangeElem> GetGuidMap()
        {
            var dataMaps = new List<IDataMap<Guid, ADChangeElem>>();

            Execute((dumpFileInfo) =>
            {
                var dataMapProvider = new DumpMapProvider<Guid, ADChangeElem>(
                    dumpFileInfo.FilePath,
                    AdSummaryMapedDumpWriterFactory.GetAdSummaryDumpsSerializer(),
                    AdSummaryMapedDumpWriterFactory.GetGuidMapStorage(dumpFileInfo.FilePath));

                dataMaps.Add(dataMapProvider.GetDataMap());
            }, "Guid Map Creator");

            // With no dumps, or none that loaded, the composite wraps an empty list.
            return new CompositeDataMap<Guid, ADChangeElem>(dataMaps);
        }

        public IDataMap<string, ADChangeElem> GetPathMap()
        {
            var dataMaps = new List<IDataMap<string, ADChangeElem>>();

            Execute((dumpFileInfo) =>
            {
                var dataMapProvider = new DumpMapProvider<string, ADChangeElem>(
                    dumpFileInfo.FilePath,
                    AdSummaryMapedDumpWriterFactory.GetAdSummaryDumpsSerializer(),
                    AdSummaryMapedDumpWriterFactory.GetPathMapStorage(dumpFileInfo.FilePath));

                dataMaps.Add(dataMapProvider.GetDataMap());
            }, "Path Map Creator");

            return new CompositeDataMap<string, ADChangeElem>(dataMaps);
        }

        /// <summary>
        /// Runs the action for each dump across the full DateTime range, so no dump is left out by
        /// time. A missing file is traced as a warning and any other failure as an error; neither
        /// stops the loop.
        /// </summary>
        private void Execute(Action<DumpFileInfo> dumpFileInfoAction, string processorType)
        {
            foreach (var dumpFileInfo in SummaryDumpsServices.GetAdSummaryDumpsInfos(_repository, DateTime.MinValue, DateTime.MaxValue))
            {
                try
                {
                    dumpFileInfoAction(dumpFileInfo);
                    Trace.TraceInformation("[AD Provider. " + processorType + "] Loaded!!! DumpFileInfo FilePath = " + dumpFileInfo.FilePath + ".");
                }
                catch (FileNotFoundException exc)
                {
                    Trace.TraceWarning("[AD Provider. " + processorType + "]. Failed to load " + "DumpFileInfo FilePath" + " = " +
                                       dumpFileInfo.FilePath + ". Exception: " + exc.Message);
                }
                catch (Exception e)
                {
                    Trace.TraceError($"[AD Provider. {processorType}]. Failed to load DumpFileInfo FilePath = {dumpFileInfo.FilePath}. Exception {e}");
                }
            }
        }
    }
}
