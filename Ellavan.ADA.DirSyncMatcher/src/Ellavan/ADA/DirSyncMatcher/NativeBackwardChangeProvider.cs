/*
 * Gathers changes for backward matching from two sources: the pocket reader and a native analyzer
 * report dump file in the repository's real-time directory. GetChanges loads the pocket first and
 * then appends the changes kept from the dump. From the dump, changes with no subjects or with any
 * system subject are returned; the remaining ones are passed to a summary dump saver writing into
 * AdSummaryBackwardDumpsDirectory. Dispose releases the pocket reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ellavan.Auditing.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.ActiveDirectoryChangesServices;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using System.IO;
using System.Diagnostics;
namespace Ellavan.ADA.DirSyncMatcher
{
    public class NativeBackwardChangeProvider : IDisposable
    {
        private readonly Repository _repository;
        private readonly ActiveDirectoryCommonSettings _settings;
        private readonly IPocketReader<ADChangeElem> _pocketReader;
        private readonly ILogger _logger;

        public NativeBackwardChangeProvider(ActiveDirectoryCommonSettings settings, Repository repository,
            IPocketReader<ADChangeElem> pocketReader,
            ILogger logger
            )
        {
            _settings = settings;
            _repository = repository;
            _pocketReader = pocketReader;
            _logger = logger;
        }

        /// <summary>
        /// Read and clear changes from pocket
        /// </summary>
        /// <returns><see cref="List{T}"/> changes</returns>
        public List<ADChangeElem> GetChanges()
        {
            var results = new List<ADChangeElem>();
            Trace.TraceInformation("Backward collection from AD is matched changes");

            results.Clear();
            TraceHelper.TraceVerbose("Loading from pocket");
            // Pocket items are added in the order the reader yields them, ahead of any dump
            // changes.
            foreach (var itemElement in _pocketReader.Load())
            {
                if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                {
                    TraceHelper.TraceVerbose(itemElement.ToString());
                }
                results.Add(itemElement);
            }
            Trace.TraceInformation($"After loading from pocket : {results.Count}");


            // Dump changes are appended after the pocket changes; a missing dump file or a read
            // error adds nothing further here.
            results.AddRange(this.ReadNativeAnalyzerDumps());

            return results;
        }

        /// <summary>
        /// reads own reports
        /// </summary>
        /// <returns>On error - empty array</returns>
        private IEnumerable<ADChangeElem> ReadNativeAnalyzerDumps()
        {
            var systemDumps = new List<IChange>();
            var nonsystemDumps = new List<ADChangeElem>();
            try
            {
                var path = Path.Combine(_repository.RealTimeDirectory, UntranslatableRes.AdReportDumpFileName);

                // When the dump file does not exist, the method returns an empty sequence and no
                // summary processing happens.
                if (File.Exists(path))
                {
                    Trace.TraceInformation("Reading " + UntranslatableRes.AdReportDumpFileName);
                    var changesStorage = new ActiveDirectoryChangesStorage(path, long.MaxValue);
                    // ToList loads the whole storage before sorting, so every change is read
                    // before any is handed to the summary saver.
                    foreach (var change in changesStorage.Load().ToList())
                    {
                        // A change with no subjects, or with at least one system subject, is
                        // returned for matching; only changes whose subjects are all non-system go
                        // to the summary saver.
                        if (!change.Subjects.Any() || change.Subjects.Any(x => x.IsSystem()))
                        {
                            nonsystemDumps.Add(change);
                            continue;
                        }

                        systemDumps.Add(change);

                    }
                    new SummaryDumpSaverHandler<ADChangeElem>(
                        _repository.AdSummaryBackwardDumpsDirectory,
                        _logger,
                        _settings.ScopeSettings.Name,
                        new AdSummaryMapedDumpWriterFactory()).Process(systemDumps);
                    Trace.TraceInformation("Archiving {0}, system report dumps put in summary creator, system dumps -{1}, non-system dumps - {2}", UntranslatableRes.AdReportDumpFileName, nonsystemDumps.Count, systemDumps.Count);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed import of an {0} native analyzer changes. Error detail: {1}", UntranslatableRes.AdReportDumpFileName, ex);
            }
            return nonsystemDumps;
        }

        public void Dispose()
        {
            Trace.TraceInformation("Disposing the provider..");
            // Null-conditional call, so disposing with no reader does nothing besides the log
            // line.
            _pocketReader?.Release();
        }
    }
}
