/*
 * Produces Group Policy change records for an audit task by combining two sources: snapshot-based
 * changes from BaseSnapshotGroupPolicyChangesProvider and native changes read through
 * INativeChangeProvider. CollectData converts the native changes and saves them into
 * _changeStorage. GetChanges and GetEventHandler later load from that storage, so they only find
 * stored changes once CollectData has run. GetChanges fetches the snapshot changes, hands the
 * stored subjects to the subjects handler, merges those subjects into matching changes by policy
 * GUID, then runs post-processors over the result. Each stage catches and logs its own exceptions,
 * so a failure in one does not stop the stages after it.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviders
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Ellavan.ADA.AuditDataModel;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.ChangeProcessors;
    using Ellavan.ADA.Common.Data;
    using Ellavan.ADA.Common.EventAnalysis;
    using Ellavan.ADA.Common.EventCollector;
    using Ellavan.ADA.Common.IO;
    using Ellavan.ADA.Common.Resources;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.ADA.GroupPolicy.ChangeProcessors;
    using Ellavan.ADA.Workflow;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Common.Services.IO;
    using Ellavan.Common.Services.Threading;

    public class GroupPolicyChangesProviderEnterprise : IChangeProvider, IEventEntryHandlerProvider
    {
        private BaseSnapshotGroupPolicyChangesProvider _providerModel;
        private GroupPolicyChangedObjectsConverter _convertsModel;
        private INativeChangeProvider _nativeProvaider;
        private readonly CTaskInfo _taskInfo;
        private readonly ISubjectsHandler _subjectHandler;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds the converted native changes between CollectData, which saves into it, and
        /// GetChanges and GetEventHandler, which load from it; it starts as a new, empty queue
        /// storage.
        /// </summary>
        private ICollectionStorage<GroupPolicyObjectChange> _changeStorage =
            new QueueStorage<GroupPolicyObjectChange>();

        /// <summary>
        /// The cancellation token may be null and is passed only to the snapshot provider; the
        /// converter is bound to the task's domain name.
        /// </summary>
        public GroupPolicyChangesProviderEnterprise(CTaskInfo taskInfo,
            INativeChangeProvider activeDirectoryChangeProvider,
            ISnapshotInfoProvider snapshotInfoProvider,
            ISubjectsHandler logonHandler,
            ILogger logger,
            ICancellationToken cancellationToken = null)
        {
            _nativeProvaider = activeDirectoryChangeProvider;
            _taskInfo = taskInfo;
            _providerModel = new BaseSnapshotGroupPolicyChangesProvider(taskInfo, snapshotInfoProvider, logger, cancellationToken);
            _convertsModel = new GroupPolicyChangedObjectsConverter(taskInfo.DomainName);
            _subjectHandler = logonHandler;
            _logger = logger;
        }
        public void CollectData()
        {
            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: Begin CollectData");
            try
            {
                var _elements = _nativeProvaider.GetNativeChanges();
                _changeStorage.Save(_convertsModel.Convert(_elements));
                // Logon events are processed only when logon session storage is enabled in the
                // Active Directory configuration, and the processor works from the repository's
                // short-term archive path.
                if (_taskInfo.ActiveDirectoryConfiguration.LogonSessionStorageEnabled)
                {
                    new EventLogLogonProcessor(_taskInfo.Repository.ShortTermArchivePath, _taskInfo.DomainName, _logger).Process();
                }
            }
            catch (Exception ex)
            {
                // The failure is traced and logged but not rethrown, so the logon step is skipped
                // and the storage may be left without this run's native changes.
                Trace.TraceError("[GroupPolicyChangesProviderEnterprise]: CollectData faild! {0}, {1}", ex.Message, ex.StackTrace);
                _logger.LogRecord(
                    new ServiceRecord(
                        string.Format(
                            EllavanLoggingRecords.ErrorAddInformationSupport,
                            ex.Message), 
                    _taskInfo.DomainName,
                    Status.Error, 
                    Ellavan.ADA.Common.Logging.ChangeProviderType.GPOStateIn.ToString()));
            }
            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: End CollectData");
        }

        public IList<IChange> GetChanges()
        {
            // Stays null if the snapshot provider throws, and the later stages then receive that
            // null.
            GPChanges _gpChanges = null;
            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: Start getting changes");

            try
            {
                _gpChanges = _providerModel.GetChanges();
            }
            catch (Exception ex)
            {
                Trace.TraceError("[GroupPolicyChangesProviderEnterprise]: " + ex.ToString());

                _logger.LogRecord(new ServiceRecord(EllavanLoggingRecords.FailedCollectGpChanges, _taskInfo.DomainName, Status.Error, Ellavan.ADA.Common.Logging.ChangeProviderType.GPOStateIn.ToString()));
            }

            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: End getting changes");

            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: Start updating subjects");

            try
            {
                // Subjects from every stored change are flattened into one list and given to the
                // subjects handler before they are merged into the snapshot changes.
                var objectSubjects = _changeStorage.Load();
                var subjects = new List<Subject>();
                foreach (GroupPolicyObjectChange change in objectSubjects)
                {
                    subjects.AddRange(change.Subject);
                }
                _subjectHandler.Process(subjects);
                UpdateSubjects(_gpChanges, objectSubjects);
            }
            catch (Exception ex)
            {
                Trace.TraceError("[GroupPolicyChangesProviderEnterprise]: " + ex.ToString());
                _logger.LogRecord(new ServiceRecord(
                    string.Format(
                        EllavanLoggingRecords.ErrorAddInformationSupport,
                            ex.Message), _taskInfo.DomainName,
                     Status.Error,
                     Ellavan.ADA.Common.Logging.ChangeProviderType.GPOStateIn.ToString()));
            }

            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: End updating subjects");

            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: Start changes processing");

            try
            {
                // Unlike the two stages above, a post-processing failure is only traced and is not
                // written to the service log.
                this.CompositePostProcessingFilter().ProcessChanges(_gpChanges);
            }
            catch (Exception ex)
            {
                Trace.TraceError("[GroupPolicyChangesProviderEnterprise]: " + ex.ToString());
            }

            Trace.TraceInformation("[GroupPolicyChangesProviderEnterprise]: End changes processing");

            return _gpChanges;
        }

        public IEventEntryHandler GetEventHandler()
        {
            // The returned handler sees only changes that CollectData saved into the storage.
            var storageChanges = _changeStorage.Load();

            return new GroupPolicyEventHandler(storageChanges);
        }

        private IChangesProcessor CompositePostProcessingFilter()
        {
            // A new composite is built on every call, given the user-name processor first and the
            // AuditCore view processor second.
            List<IChangesProcessor> _list = new List<IChangesProcessor>();
            _list.Add(new GroupPolicyUserNamesProcessor(_taskInfo.DomainName));
            _list.Add(new GroupPolicyAuditCoreView());
            var processor = new CompositeChangeProcessor(_list);
            return processor;
        }

        private void UpdateSubjects(IEnumerable<IChange> gpChanges, IEnumerable<GroupPolicyObjectChange> subjectChanges)
        {
            // Stored changes are searched through GroupPolicyIdComparer, so each snapshot change
            // can find its stored counterparts from its GPO GUID.
            var searcher = new BinarySearcher<GroupPolicyObjectChange>(subjectChanges, new GroupPolicyIdComparer());
            foreach (var change in gpChanges.Cast<GPChangeElem>())
            {
                // The Guid constructor throws on a malformed strGPOGuid, and more than one stored
                // change may match the same policy.
                foreach (var contextChange in Search(searcher, new Guid(change.strGPOGuid)))
                {
                    // Example: a change with subjects [System, UserA] matched by a stored change
                    // with [UserB] ends with [UserA, UserB]; a match with no subjects leaves the
                    // list unchanged, System entries included.
                    if (contextChange.Subject.Count > 0)
                    {
                        RemoveSubjectsWithSystemInitiator(change.Subjects);
                        change.Subjects.AddRange(contextChange.Subject);
                    }
                }
            }
        }

        private static void RemoveSubjectsWithSystemInitiator(IList<Subject> subjects)
        {
            // Walks backwards so that RemoveAt does not shift entries that have not been checked
            // yet; the comparison ignores case.
            for (var i = subjects.Count - 1; i >= 0; i--)
            {
                if (LocalizationResources.System.EqualsCaseInsensitive(subjects[i].Initiator))
                    subjects.RemoveAt(i);
            }
        }

        private static IEnumerable<GroupPolicyObjectChange> Search(BinarySearcher<GroupPolicyObjectChange> searcher, Guid policyGuid)
        {
            // The searcher compares this probe, which carries only PolicyId, against the stored
            // changes.
            var changeInfo = new GroupPolicyObjectChange();
            changeInfo.PolicyId = policyGuid;

            return searcher.Search(changeInfo);
        }
    }
}
