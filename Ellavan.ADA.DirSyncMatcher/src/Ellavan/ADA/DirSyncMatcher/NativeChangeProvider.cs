/*
 * Supplies changes for matching from native analyzer dumps and from the forward-collection pocket.
 * GetChanges reads dumps through a reader positioned by LastProcessedNativeDump, applies the
 * optional change filter, and drops changes whose old or new object path is in the scope's omit
 * container. It then records the current dump's file time back into the shared collector settings
 * and appends the pocket changes. Dispose releases the pocket reader and commits and disposes each
 * pocket writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;


namespace Ellavan.ADA.DirSyncMatcher
{
    public class NativeChangeProvider : IAdNativeChangeProvider, IDisposable
    {
        private readonly Repository _repository;
        private readonly CollectorSettings _collectorSettings;
        private readonly IPocketReader<ADChangeElem> _pocketReader;
        /// <summary>
        /// A null argument becomes an empty list so Dispose can loop over writers without a null
        /// check on the list itself.
        /// </summary>
        private readonly List<IPocketWriter<ADChangeElem>> _pocketWriteList;
        private readonly IListFilter<ADChangeElem> _changeFilter;
        /// <summary>
        /// Omit container for the scope, loaded once in the constructor and consulted for every
        /// dump change.
        /// </summary>
        private readonly IOmitContainer _targetAdOmitContainer;

        public NativeChangeProvider(
            CollectorSettings collectorSettings,
            ScopeCommonSettings scopeCommonSettings,
            Repository repository,
            IPocketReader<ADChangeElem> pocketReader,
            List<IPocketWriter<ADChangeElem>> pocketWriterList = null,
            IListFilter<ADChangeElem> changeFilter = null)
        {
            this._collectorSettings = collectorSettings;
            this._repository = repository;
            this._pocketReader = pocketReader;
            this._pocketWriteList = pocketWriterList ?? new List<IPocketWriter<ADChangeElem>>();
            this._changeFilter = changeFilter;
            var listContainerLoader = new ListContainersLoader(scopeCommonSettings.Name);
            _targetAdOmitContainer = listContainerLoader.UiOmitPathContainer();
        }

        /// <summary>
        /// Returns Change objects from native AD Analyzer
        /// </summary>
        /// <returns>On error - empty array</returns>
        public virtual List<ADChangeElem> GetChanges()
        {
            Trace.TraceInformation("Reading events from native AD analyzer for matching");
            var changes = new List<ADChangeElem>();

            // The reader starts from the stored LastProcessedNativeDump, so advancing that value
            // below decides where the next call begins.
            var dumpsReader =
                NativeDumpsReaderWriterFactory.CreateDumpsReader(_repository.NativeChangesDirectory,
                   _collectorSettings.LastProcessedNativeDump);
            changes.Clear();


            TraceHelper.TraceVerbose("Loading from native dumps");

            var tempChanges = dumpsReader.ReadItems().ToList();

            // The filter is optional; if it throws, the error is logged and processing continues
            // with tempChanges as it stands.
            if (_changeFilter != null)
            {
                Trace.TraceInformation("Begin Filtering changes");
                try
                {
                    _changeFilter.Filter(tempChanges);
                }
                catch (Exception e)
                {
                    Trace.TraceError("Error filtering changes.\r\n" + e.ToString());
                }
                Trace.TraceInformation("Finish Filtering changes");
            }

            var contaierCount = 0;
            foreach (var adChangeElem in tempChanges)
            {
                if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                {
                    TraceHelper.TraceVerbose(adChangeElem.ToString());
                }

                // Either path matching the omit container is enough to skip the change; skipped
                // changes are only counted, not returned.
                if (_targetAdOmitContainer.Contains(adChangeElem.strObjectPath) ||
                    _targetAdOmitContainer.Contains(adChangeElem.strObjectPath_New))
                {
                    contaierCount++;
                    TraceHelper.TraceVerbose("Changes has objectPath from skipped domain");
                    continue;
                }
                changes.Add(adChangeElem);
            }
            Trace.TraceInformation("Count of omitted by path container domains: {0}.", contaierCount);


            Trace.TraceInformation("Loading from native analyzer - Done. Loaded {0} changes (from {1})", changes.Count, _repository.NativeChangesDirectory);

            // The stored position advances when anything was read, including when every change was
            // omitted, because those dumps were still consumed; with nothing read it stays put.
            if (changes.Count > 0 || contaierCount > 0)
            {
                if (dumpsReader.CurrentDump != null)
                {
                    // The dump's FileTime is written into the shared collector settings object,
                    // which the next reader creation uses.
                    _collectorSettings.LastProcessedNativeDump = dumpsReader.CurrentDump.FileTime;

                    Trace.TraceInformation("Last processed native dump - {0}", _collectorSettings.LastProcessedNativeDump.DateTimeToUnderscoreString());
                }
            }

            // Pocket changes are appended after the dump changes and do not pass through the
            // filter or the omit-container check.
            AddNativeAnalyzerPocketChanges(changes);

            Trace.TraceInformation("Reading changes from native analyzer is complete");
            return changes;
        }

        private void AddNativeAnalyzerPocketChanges(ICollection<ADChangeElem> results)
        {

            try
            {
                Trace.TraceInformation("Loading from pocket");

                TraceHelper.TraceVerbose("Loading from pocket");
                int i = 0;
                foreach (var itemElement in _pocketReader.Load())
                {
                    if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                    {
                        TraceHelper.TraceVerbose(itemElement.ToString());
                    }
                    results.Add(itemElement);
                    i++;
                }
                Trace.TraceInformation("From pocket loaded: {0}, from own forward collection pocket.", i);

            }
            catch (Exception ex)
            {
                Trace.TraceError($"Failed import from native analyzer changes. Error detail: {ex}");
            }
        }

        public void Dispose()
        {
            Trace.TraceInformation("Disposing the provider ..");
            _pocketReader?.Release();
            foreach (var writer in _pocketWriteList)
            {
                // Each writer is committed before it is disposed; null entries in the list are
                // skipped.
                writer?.Commit();
                writer?.Dispose();
            }
            Trace.TraceInformation("Provider has been disposed.");
        }
    }
}
