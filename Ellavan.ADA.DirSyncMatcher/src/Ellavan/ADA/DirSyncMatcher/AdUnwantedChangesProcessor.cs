/*
 * Removes unwanted changes from a list by checking them against the stored AD summary dumps of one
 * scope. It takes the scope's shared read lock and opens the Guid and path maps over all dumps. It
 * then hands FilteredChangesProcessor a filter built from the scope name and two time offsets. The
 * maps are disposed before the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.IndependentServices.Services;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Repository.Dumps.AD.Summary;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class AdUnwantedChangesProcessor : IChangesProcessor
    {
        private readonly Repository _repository;
        private readonly ScopeCommonSettings _itemSettings;
        private readonly ChangeFilterFactory _unwantedChangesLifeTimeData;

        /// <summary>
        /// Held only while ProcessChanges runs, and reset to null in the finally block.
        /// </summary>
        private ReaderWriterResourceLock _openLock;

        public AdUnwantedChangesProcessor(Repository repository, ScopeCommonSettings itemSettings,
            TimeSpan aalMatchOffsetTime, TimeSpan userCreationEventTime)
        {
            _repository = repository;
            _itemSettings = itemSettings;
            _unwantedChangesLifeTimeData = new ChangeFilterFactory(_itemSettings.Name, aalMatchOffsetTime, userCreationEventTime);
        }

        public void ProcessChanges(IList<IChange> changes)
        {
            // Null or empty input returns before any lock is taken or any dump is opened.
            if (changes == null || changes.Count == 0) return;

            try
            {
                Trace.TraceInformation("AdUnwantedChangesProcessor begin");

                _openLock = AdSummaryDumpsLockServices.CreateResourceLock(_itemSettings.Id);
                Trace.TraceInformation($@"AdUnwantedChangesProcessor, RaderWriterLock objectReadLock = {_itemSettings.Id}");

                // Entered before any map is opened, so the dumps are read only while the lock is
                // held.
                _openLock.EnterReadLock();
                var mapFactory = new AdSummaryDumpsMapFactory(_repository);

                using (var guidMap = mapFactory.GetGuidMap())
                {
                    using (var pathMap = mapFactory.GetPathMap())
                    {
                        IChangesProcessor changeProcessor = new FilteredChangesProcessor(_unwantedChangesLifeTimeData.CreateFilter(guidMap, pathMap));
                        changeProcessor.ProcessChanges(changes);
                    }
                }

                Trace.TraceInformation("AdUnwantedChangesProcessor end");
            }
            catch (Exception e)
            {
                // Errors are traced and swallowed, so collection goes on with the changes as the
                // filter left them.
                Trace.TraceError($"Error when delete unwanted changes {e}");
            }
            finally
            {
                if (_openLock != null)
                {
                    // Checked because an exception may come before or during EnterReadLock, when
                    // there is no read lock to exit.
                    if (_openLock.IsReadLock)
                        _openLock.ExitReadLock();

                    _openLock.Dispose();
                    _openLock = null;
                }
            }
        }
    }
}
