/*
 * Gathers directory changes for one domain and keeps the mail-server part and the logon-relevant
 * part in a single change list held in the changes_ field. CollectData fills that list from the
 * native provider. GetEventHandler and GetAuditLoggingEventHandler give that same list object to
 * the handlers they build. GetChanges then filters and processes the list and returns it. Because
 * every member works on that one field, the list GetChanges returns holds whatever the collection
 * step and those handlers put into it beforehand.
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
using ILogger = Ellavan.Auditing.Services.EllavanLogging.ILogger;

namespace Ellavan.ADA.Exchange.ChangeProviders
{
    public class ExchangeServersChangeProvider : IChangeProvider,
                                    IEventEntryHandlerProvider,
                                    IAuditLoggingEntryHandlerProvider
    {
        /// <summary>
        /// The ActiveDirectoryToExchange helper is built once here for the task's domain and is
        /// reused by every CollectData call.
        /// </summary>
        public ExchangeServersChangeProvider(CTaskInfo taskInfo, INativeChangeProvider nativeProvider, ISubjectsHandler logonHandler, ILogger logger)
        {
            taskInfo_ = taskInfo;
            nativeProvider_ = nativeProvider;
            activeDirectoryToExchange_ = new ActiveDirectoryToExchange(taskInfo.DomainName, null);
            logonHandler_ = logonHandler;
            logger_ = logger;
        }

        /// <summary>
        /// Receives the subjects of the collected changes during GetChanges.
        /// </summary>
        private readonly ISubjectsHandler logonHandler_;
        private readonly ILogger logger_;
        public void CollectData()
        {
            // The logon processor runs before native changes are read, and only when logon session
            // storage is enabled for the task; it works on the repository's short-term archive
            // path.
            if (taskInfo_.ActiveDirectoryConfiguration.LogonSessionStorageEnabled)
            {
                var logonProcessor = new EventLogLogonProcessor(taskInfo_.Repository.ShortTermArchivePath, taskInfo_.DomainName, logger_);
                logonProcessor.Process();
            }

            // There are three separate lists: every native change, the mail-server subset split
            // off from them, and the logon-relevant subset. Only the last two ever reach changes_.
            var ntChanges = new ADChanges();
            var exchChanges = new ADChanges();
            var logonChanges = new ADChanges();

            Trace.TraceInformation("===Collecting changes===");

            try
            {
                // If reading native changes throws, a failure record is logged and the method
                // carries on. Whatever the two subset lists hold at that moment, possibly nothing,
                // is still appended below.
                ntChanges.AddRange(nativeProvider_.GetNativeChanges());
                var logonCollector = new AuditChangeCollector(taskInfo_.DomainName);
                // Selection runs on the full native set, before the split below.
                logonChanges.AddRange(logonCollector.SelectRelevantElems(ntChanges));

                // exchChanges is passed in empty; what it holds afterwards is the part appended to
                // changes_ as mail-server changes.
                activeDirectoryToExchange_.SplitActiveDirectoryChanges(ntChanges, exchChanges);

            }
            catch (Exception exc)
            {
                Trace.TraceError("the following error while GetNativeChanges task execution{0}", exc.ToString());
                logger_.LogRecord(new ServiceRecord(EllavanLoggingRecords.FailedCollectExchChanges, taskInfo_.DomainName,
                    Status.Fail, ChangeProviderType.Exchange.ToString()));
            }

            Trace.TraceInformation("---Collecting ntChanges Done---");

            Trace.TraceInformation("---Processing NT Changes---");

            try
            {
                // Entries are appended rather than replaced, so a second CollectData call adds to
                // what earlier calls left in changes_. Mail-server entries go in ahead of logon
                // entries.
                changes_.changes.AddRange(exchChanges.changes);
                changes_.changes.AddRange(logonChanges.changes);

                // The processor runs over all of changes_, including entries left by earlier
                // calls; a failure here is only traced, with no service record.
                new List<INativeChangeProcessor>
                    {
                        new OmittedPropertyChangeProcessor(taskInfo_.DomainName)
                    }.ForEach( x => x.ProcessChanges(changes_));

            }
            catch (Exception exc)
            {
                Trace.TraceError("the following error while GetNativeChanges task execution{0}", exc.ToString());
            }

            Trace.TraceInformation("---Finishing---");
        }

        private readonly CTaskInfo taskInfo_;
        private readonly INativeChangeProvider nativeProvider_;
        /// <summary>
        /// This list is shared with the handlers built below and is returned by GetChanges, so it
        /// is one live list rather than a snapshot.
        /// </summary>
        private ADChanges changes_ = new ADChanges();
        private readonly ActiveDirectoryToExchange activeDirectoryToExchange_;

        /// <summary>
        /// The steps here run in order on the shared list. Event-based filtering and subject
        /// processing come first. Mail-server elements are then taken out so they skip the
        /// directory processors, and they are added back at the end, even if a step throws. If any
        /// step throws, the list is otherwise returned as it stands at that point.
        /// </summary>
        public IList<IChange> GetChanges()
        {
            // Starts empty, so the finally block appends nothing when a step throws before the
            // mail-server elements are taken out.
            IList<ADChangeElem> eventChanges = new List<ADChangeElem>();

            Trace.TraceInformation("===get changes from notification===");

            try
            {
                new EventBasedChangesFilter().ProcessChanges(changes_);
                logonHandler_.Process(ChangeHelper.Subjects(changes_));

                eventChanges = ExchangeChangeExtractor.RemoveExchangeElements(changes_);
                // The processor receives a new list holding the same elements, so adding or
                // removing entries in that list does not change eventChanges.
                new ExchangeAalChangesProcessor().ProcessChanges(eventChanges.Cast<IChange>().ToList());

                ActiveDirectoryToExchange.FilterActiveDirectoryEventBasedChanges(changes_);
                ChangesProcessorFactory.CreateExchangeServersChangesProcessor(taskInfo_.DomainName).ProcessChanges(changes_);
                AuditChangeCollector.MarkSyntheticChanges(changes_);
                AuditChangeCollector.FilterOmittedProperties(changes_, taskInfo_.DomainName);
            }
            catch (Exception e)
            {
                Trace.TraceError("GetChanges failed: " + e);
            }
            finally
            {
                changes_.AddRange(eventChanges);
            }

            Trace.TraceInformation("---done changes from notification---");
            // Returns the field itself, so callers see later changes made through the handlers,
            // and their own edits reach the handlers' list.
            return changes_;
        }

        public IEventEntryHandler GetEventHandler()
        {
            var handlers = new List<IEventEntryHandler>
            {
                new DirectoryServiceAccessEntryHandler(taskInfo_.DomainName, taskInfo_.Repository, changes_)
            };

            // The membership handler is added only when the registry flag is set; it reaches
            // changes_ through an EventBasedChangesContainer wrapped around it.
            if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ProcessAccountManagementMembership)
            {
                var provider = new EventBasedChangesContainer(changes_);
                var objectSearcher = new DeletedObjectsSearcher(taskInfo_.DomainName);
                handlers.Add(new MembershipEventBasedEntryHandler(provider, objectSearcher, true));
            }

            return new EventEntryCompositeHandler(handlers);
        }


        public IAuditLoggingEntryHandler GetAuditLoggingEventHandler()
        {
            // Both audit-log handlers get the same changes_ instance as the event handlers above.
            var handlers = new IAuditLoggingEntryHandler[]
            {
                new ExchangeCmdletEventHandler(taskInfo_, changes_),
                new ExchangeAuditHandler(changes_)
            };

            return new CompositeEventHandler(handlers);
        }
    }
}
