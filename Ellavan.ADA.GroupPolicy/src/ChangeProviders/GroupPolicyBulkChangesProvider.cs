/*
 * Supplies GPO changes for a bulk pipeline in two phases that share the nativeChanges field.
 * GetNativeChanges first converts the native AD changes into per-policy records and stores them.
 * It then returns the changes found by comparing snapshots. The processor returned by
 * GetChangesProcessor later passes every stored subject to the logon handler and uses those
 * subjects in place of the default subjects on matching snapshot changes. It then runs the
 * serialization pre-processors. GetEventHandler also reads the stored list, so GetNativeChanges
 * must run before both. Each step logs its failures and continues to the next step.
 */
using Ellavan.ADA.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Data;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.GroupPolicy.ChangeProcessors;
using Ellavan.ADA.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.ChangeProviders
{
    /// <summary>
    /// Provider of changes in GPOs
    /// </summary>
    public class GroupPolicyBulkChangesProvider : IGenericChangesProvider<GPChanges>, IGenericEventHandlerProvider<GPChanges>
    {
        private readonly BaseSnapshotGroupPolicyChangesProvider snapshotGroupPolicyChangesProvider;
        private readonly INativeChangeProvider activeDirectoryChangeProvider;
        private readonly GroupPolicyChangedObjectsConverter objectsConverter;
        /// <summary>
        /// Written only by GetNativeChanges; if the conversion throws, it keeps its previous value,
        /// which is null before the first successful call.
        /// </summary>
        private IList<GroupPolicyObjectChange> nativeChanges;
        private readonly CTaskInfo taskInfo;
        private readonly ISubjectsHandler logonHandler;
        private readonly ILogger logger;

        public GroupPolicyBulkChangesProvider(CTaskInfo taskInfo, INativeChangeProvider activeDirectoryChangeProvider, ISnapshotInfoProvider snapshotInfoProvider, ISubjectsHandler logonHandler, ILogger logger, ICancellationToken cancellationToken = null)
        {
            this.activeDirectoryChangeProvider = activeDirectoryChangeProvider;
            this.snapshotGroupPolicyChangesProvider = new BaseSnapshotGroupPolicyChangesProvider(taskInfo, snapshotInfoProvider, logger, cancellationToken);
            this.objectsConverter = new GroupPolicyChangedObjectsConverter(taskInfo.DomainName);
            this.taskInfo = taskInfo;
            this.logonHandler = logonHandler;
            this.logger = logger;
        }

        private IChangesProcessor GetGpPreProcessor()
        {
            // A new composite is built on each call, holding the user-name processor and then the
            // audit core view.
            var processors = new List<IChangesProcessor>();
            processors.Add(new GroupPolicyUserNamesProcessor(taskInfo.DomainName));
            processors.Add(new GroupPolicyAuditCoreView()); 
            var serializerPreProcessor = new CompositeChangeProcessor(processors);
            return serializerPreProcessor;
        }

        private void CorrectSubjectsBySnapshotSubjects(IEnumerable<IChange> gpChanges, IEnumerable<GroupPolicyObjectChange> objectsChanges)
        {
            // Native records are matched by policy id through GroupPolicyIdComparer.
            var binarySearcher = new BinarySearcher<GroupPolicyObjectChange>(objectsChanges, new GroupPolicyIdComparer());
            foreach (GPChangeElem gp in gpChanges)
            {
                // new Guid throws FormatException on a malformed GPO id, and the cast throws if a
                // change is not a GPChangeElem; NotifyGroupPolicyChanges catches and logs both.
                foreach (var recordInfo in SearchRecordsByKey(binarySearcher, new Guid(gp.strGPOGuid)))
                {
                    // Native records without subjects leave the change untouched. With two
                    // matching records that both have subjects, the defaults are removed once and
                    // both subject lists are appended in order.
                    if (recordInfo.Subject.Count > 0)
                    {
                        // remove default subject
                        RemoveDefSubjects(gp.Subjects);
                        gp.Subjects.AddRange(recordInfo.Subject);
                    }
                }
            }
        }

        private static void RemoveDefSubjects(IList<Subject> subjects)
        {
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for (int i = subjects.Count - 1; i >= 0; i--)
            {
                // Only subjects whose initiator matches the default subject name, ignoring case,
                // are removed; all others stay.
                if (subjects[i].Initiator.EqualsCaseInsensitive(DefaultSubject.Name))
                {
                    subjects.RemoveAt(i);
                }
            }
        }

        private static IEnumerable<GroupPolicyObjectChange> SearchRecordsByKey(BinarySearcher<GroupPolicyObjectChange> searcher, Guid uid)
        {
            // The probe object carries only the key that the comparer looks at.
            var searchObj = new GroupPolicyObjectChange();
            searchObj.PolicyId = uid; 
            return searcher.Search(searchObj);
        }

        public GPChanges GetNativeChanges()
        {
            Trace.TraceInformation("Extracting objects changes using native");
            try
            {
                // A failure here is logged, and the snapshot phase below still runs.
                this.nativeChanges = this.objectsConverter.Convert(this.activeDirectoryChangeProvider.GetNativeChanges());
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to extract object changes for snapshot tracking using native: {0} {1}", ex.Message, ex.StackTrace);
                logger.LogRecord(new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message), taskInfo.DomainName, Status.Error, ChangeProviderType.GpProvider.ToString()));
            }

            Trace.TraceInformation("Extracting objects changes using native has completed");
            Trace.TraceInformation("Extracting objects changes using snapshot");

            var result = new GPChanges();
            try
            {
                // The snapshot provider catches its own errors; this catch handles anything thrown
                // outside them and falls back to the empty collection.
                result = this.snapshotGroupPolicyChangesProvider.GetChanges();
            }
            catch (Exception ex)
            {
                var error = "Backward changes collection failed.";
                Trace.TraceError(error + ex);
                logger.LogRecord(new ServiceRecord(EllavanLoggingRecords.FailedCollectGpChanges, taskInfo.DomainName, Status.Error, ChangeProviderType.GpProvider.ToString()));
            }

            Trace.TraceInformation("Extracting object changes using snapshot has completed");
            return result;
        }

        public IGenericChangesProcessor<GPChanges> GetChangesProcessor()
        {
            return new ActionChangesProcessor<GPChanges>(NotifyGroupPolicyChanges);
        }

        public IEventEntryHandler GetEventHandler(GPChanges changes)
        {
            // The handler is built over the list that GetNativeChanges stored.
            return new GroupPolicyEventHandler(nativeChanges);
        }

        /// <summary>
        /// Notifies about collected user logon subjects
        /// </summary>
        /// <param name="changes">collected changes</param>
        private void NotifyGroupPolicyChanges(GPChanges changes)
        {
            Trace.TraceInformation("Notifying UserLogon changes");
            try
            {
                // Subjects from every native record are flattened into one list, and that list
                // goes to the logon handler before the subject correction.
                var subject = new List<Subject>();
                subject.AddRange(this.nativeChanges.SelectMany(change => change.Subject));
                logonHandler.Process(subject);
                // Correction comes after the logon notification; if either step throws, the rest
                // of this block is skipped, but serialization still runs.
                CorrectSubjectsBySnapshotSubjects(changes, this.nativeChanges);
            }
            catch (Exception ex)
            {
                var error = "User Logon changes notification failed.";
                Trace.TraceError(error + ex);
                logger.LogRecord(new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorAddInformationSupport, ex.Message), taskInfo.DomainName, Status.Error, ChangeProviderType.GpProvider.ToString()));
            }

            Trace.TraceInformation("GroupPolicy changes notification has completed");

            Trace.TraceInformation("Group Policy serialization");

            try
            {
                // Serialization errors are traced only, unlike the block above, which also writes
                // a service log record.
                this.GetGpPreProcessor().ProcessChanges(changes);
            }
            catch (Exception ex)
            {
                var error = "Group Policy serialization.";
                Trace.TraceError(error + ex);
            }

            Trace.TraceInformation("Group Policy serialization has completed");
        }
    }
}
