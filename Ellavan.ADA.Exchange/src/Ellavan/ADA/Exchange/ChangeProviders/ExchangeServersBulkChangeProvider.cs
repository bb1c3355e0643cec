/*
 * Supplies Active Directory changes for Exchange server auditing in stages. GetNativeChanges pulls
 * changes from the injected native provider, adds the elements the audit collector picks out,
 * merges them with the split-out directory changes and strips omitted properties. The two handler
 * factories build composite handlers bound to the ADChanges instance they are given.
 * GetChangesProcessor returns a callback that filters and enriches event-based changes in place.
 * Failures inside the try blocks are traced or logged rather than rethrown, so a failed step
 * yields fewer or unfiltered changes instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.ChangesProcessors;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Exchange.ChangeProcessors;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Exchange.ChangeProviders
{
    public class ExchangeServersBulkChangeProvider : IGenericChangesProvider<ADChanges>, IGenericEventHandlerProvider<ADChanges>, IGenericAalHandlerProvider<ADChanges>
    {
        private readonly CTaskInfo _taskInfo;
        private readonly INativeChangeProvider _nativeProvider;

        /// <summary>
        /// Built once from the task's domain; GetNativeChanges uses it to split the collected
        /// changes.
        /// </summary>
        private readonly ActiveDirectoryToExchange _activeDirectoryToExchange;
        private readonly ISubjectsHandler _subjectsHandler;
        private readonly ILogger _logger;

        public ExchangeServersBulkChangeProvider(CTaskInfo taskInfo, INativeChangeProvider nativeProvider, ISubjectsHandler logonHandler, ILogger logger)
        {
            _taskInfo = taskInfo;
            _nativeProvider = nativeProvider;

            _activeDirectoryToExchange = new ActiveDirectoryToExchange(taskInfo.DomainName);
            _subjectsHandler = logonHandler;
            this._logger = logger;
        }

        public ADChanges GetNativeChanges()
        {
            // Logon sessions are processed before any collection and outside the try blocks, so an
            // exception here does escape GetNativeChanges.
            if (_taskInfo.ActiveDirectoryConfiguration.LogonSessionStorageEnabled)
            {
                new EventLogLogonProcessor(_taskInfo.Repository.ShortTermArchivePath, _taskInfo.DomainName, _logger).Process();
            }

            // The four containers are the full native set, the target that
            // SplitActiveDirectoryChanges fills, the collector's selection, and the merged result
            // that is returned.
            var exchHosts_ADChanges = new ADChanges();

            var activeDirectoryChanges = new ADChanges();
            var exchangeChanges = new ADChanges();

            var sysGroupParent = new ADChanges();

            Trace.TraceInformation(@"Entering Exchange.GetChanges()");

            // Phase I: Convert the AD changes into Exchange changes
            try
            {
                // collect Active Directory changes from native change provider.
                exchHosts_ADChanges.AddRange(_nativeProvider.GetNativeChanges());

                // The selection runs on the full native set before the split, so what it picks
                // does not depend on the Exchange filter.
                var chainer = new AuditChangeCollector(_taskInfo.DomainName);
                sysGroupParent.AddRange(chainer.SelectRelevantElems(exchHosts_ADChanges));

                // filter only Exchange's changes.
                _activeDirectoryToExchange.SplitActiveDirectoryChanges(exchHosts_ADChanges, activeDirectoryChanges);
            }
            catch (Exception e)
            {
                Trace.TraceError(@"Failed to collect changes from domain controller due to the exception {0}", e);
                // Whatever the lists already hold is kept, and the method goes on to merge and
                // return it, so a collection failure produces a partial or empty result.
                _logger.LogRecord(new ServiceRecord(EllavanLoggingRecords.FailedCollectExchChanges, _taskInfo.DomainName, Status.Error, ChangeProviderType.ActiveDirectoryNative.ToString()));
            }

            Trace.TraceInformation(@"Exiting Exchange.GetChanges()");
            Trace.TraceInformation(@"Exiting Exchange.FilterUnwantedProperties()");

            try
            {
                // The result list is built fresh from both sources, so it is valid even when the
                // first block failed part-way.
                exchangeChanges.changes.AddRange(activeDirectoryChanges.changes);
                exchangeChanges.changes.AddRange(sysGroupParent.changes);

                // A single native processor, which edits exchangeChanges in place by removing
                // omitted and AAL property details.
                var processors = new List<INativeChangeProcessor>
                                     {
                                         new OmittedPropertyChangeProcessor(_taskInfo.DomainName),
                                     };

                processors.ForEach(p => p.ProcessChanges(exchangeChanges));
            }
            catch (Exception e)
            {
                // A filter failure is only traced; the merge is still returned, filtered only as
                // far as the processor got.
                Trace.TraceError(@"Failed to apply native changes filters. Exception {0}", e.ToString());
            }

            Trace.TraceInformation(@"Exiting Exchange.FilterUnwantedProperties()");

            return exchangeChanges;
        }

        /// <summary>
        /// The directory access handler is always present. The membership handler is added only
        /// when the registry flag is set, and both are bound to the same changes instance.
        /// </summary>
        public IEventEntryHandler GetEventHandler(ADChanges changes)
        {
            var handlers = new List<IEventEntryHandler>
                {
                    new DirectoryServiceAccessEntryHandler(_taskInfo.DomainName, _taskInfo.Repository, changes),
                };

            if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ProcessAccountManagementMembership)
            {
                handlers.Add(new MembershipEventBasedEntryHandler(new EventBasedChangesContainer(changes), new DeletedObjectsSearcher(_taskInfo.DomainName), true));
            }

            return new EventEntryCompositeHandler(handlers);
        }

        public IAuditLoggingEntryHandler GetAuditLoggingEventHandler(ADChanges changes)
        {
            // Both audit handlers work against the same changes: one takes the typed collection
            // and the other a view of it as IChange.
            return new CompositeEventHandler(new IAuditLoggingEntryHandler[]
                {
                    new ExchangeCmdletEventHandler(_taskInfo, changes),
                    new ExchangeAuditHandler(changes.Cast<IChange>())
                });
        }

        public IGenericChangesProcessor<ADChanges> GetChangesProcessor()
        {
            // The returned processor defers to GetEventBasedChanges, which mutates the ADChanges
            // it receives rather than producing a new collection.
            return new ActionChangesProcessor<ADChanges>(this.GetEventBasedChanges);
        }

        /// <summary>
        /// Order matters: the Exchange elements are taken out before the directory filters and
        /// processors run, and are added back at the end (even if a step throws), so those steps
        /// never see them.
        /// </summary>
        private void GetEventBasedChanges(ADChanges adChanges)
        {
            // Starts empty so that the finally block adds nothing back if the failure happens
            // before the Exchange elements are extracted.
            IList<ADChangeElem> tempAdChanges = new List<ADChangeElem>();
            try
            {
                Trace.TraceInformation(@"Entering Exchange.GetEventBasedChanges()");
                new EventBasedChangesFilter().ProcessChanges(adChanges);

                // Subjects are handled before extraction, so the Exchange elements' subjects are
                // included.
                _subjectsHandler.Process(ChangeHelper.Subjects(adChanges));
                tempAdChanges = ExchangeChangeExtractor.RemoveExchangeElements(adChanges);

                // The extracted Exchange elements get only this AAL processor, instead of the
                // directory chain that runs below.
                new ExchangeAalChangesProcessor().ProcessChanges(tempAdChanges.Cast<IChange>().ToList());

                ActiveDirectoryToExchange.FilterActiveDirectoryEventBasedChanges(adChanges);

                ChangesProcessorFactory.CreateExchangeServersChangesProcessor(_taskInfo.DomainName).ProcessChanges(adChanges);

                AuditChangeCollector.MarkSyntheticChanges(adChanges);

                AuditChangeCollector.FilterOmittedProperties(adChanges, _taskInfo.DomainName);
            }
            catch (Exception e)
            {
                Trace.TraceError(@"Failed to get changes from event log. Exception {0}", e);
            }
            finally
            {
                adChanges.changes.AddRange(tempAdChanges);
            }

            Trace.TraceInformation(@"Exiting Exchange.GetEventBasedChanges()");
        }
    }
}
