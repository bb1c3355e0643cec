/*
 * Uploads the newest state-in-time snapshot from the repository. Filters are registered through
 * AddUploadRule, which must happen before UploadLatestSnapshot; with none registered nothing is
 * uploaded. Each filter that accepts the last snapshot supplies an uploader context. The contexts
 * are opened and wrapped in a CompositeSnapshotUploader, and the decompressed snapshot is pushed
 * to the database through SnapshotProcessor. The contexts are closed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Ellavan.ADA.SitServiceWorkflow;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Tracing;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.Common.Services.IO;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Services;

internal sealed class SnapshotUploadService
{
    private readonly ActiveDirectoryCommonSettings m_ActiveDirectoryCommonSettings;
    private readonly SitServiceUpdaterSettings m_SitServiceUpdaterSettings;

    /// <summary>
    /// Filled by AddUploadRule in call order; UploadLatestSnapshot queries the filters in that
    /// order.
    /// </summary>
    private readonly List<ISnapshotUploadFilter> m_MembershipProcessors = new List<ISnapshotUploadFilter>();

    private readonly Repository m_Repository;
    private readonly ILogger m_Logger;

    public SnapshotUploadService(ActiveDirectoryCommonSettings activeDirectoryCommonSettings, SitServiceUpdaterSettings sitServiceUpdaterSettings, ILogger logger)
    {
        m_ActiveDirectoryCommonSettings = activeDirectoryCommonSettings;
        m_SitServiceUpdaterSettings = sitServiceUpdaterSettings;
        m_Logger = logger;

        m_Repository = RepositoryFactory.CreateStaRepository(m_ActiveDirectoryCommonSettings.CommonSettings.AuditArchive, m_ActiveDirectoryCommonSettings.ScopeSettings);
    }

    internal void UploadLatestSnapshot()
    {
        var snapshotManager = new SnapshotInformationManager(m_Repository.BaseDirectory, ADSnapshot.GetSnapshotFileExt(), SnapshotType.StateInTime, true);
        // Returning here also keeps Last() below from throwing on an empty sequence.
        if (!snapshotManager.Snapshots.Any())
        {
            return;
        }

        // Any returns false for an empty filter list, so with no rules registered the method
        // returns here.
        if (!m_MembershipProcessors.Any(processor => processor.ShouldUpload(snapshotManager.Snapshots.Last())))
        {
            return;
        }

        var contexts = new List<ISnapshotUploaderContext>();
        var lastSnapshotInfo = snapshotManager.Snapshots.Last();

        var file = new CompressedFile(lastSnapshotInfo.Name);
        ITempFileNameCreator tempFileNameCreator = new DirectoryTempFileNameCreator(m_Repository.SitService);
        // The usings dispose domainSnapshot first and then the stream. Temporary file names for
        // the compressed file come from the SitService directory.
        using (var stream = file.BeginUsingStream(tempFileNameCreator))
        using (var domainSnapshot = new DomainSnapshot(stream, m_ActiveDirectoryCommonSettings.ScopeSettings.Name,
                   SnapshotStorageHolderCreatorFactory.GetCreatorWithDn(
                       ListFileHelper.IsPlaceholderList(m_Repository.Common.SitServiceUpdaterSettingsDirectory))))
        {
            var processorContext = new OmitListProvider(m_ActiveDirectoryCommonSettings.ScopeSettings.Name, m_Repository.Common.SitServiceUpdaterSettingsDirectory);

            foreach (var processor in m_MembershipProcessors)
            {
                // Only the filters that accept the last snapshot contribute a context.
                if (processor.ShouldUpload(snapshotManager.Snapshots.Last()))
                {
                    contexts.Add(processor.CreateUploaderContext(snapshotManager.Snapshots.Last(), domainSnapshot));
                }
            }

            // Contexts are opened before DirectorySnapshot, which calls into them through the
            // composite uploader.
            contexts.ForEach(context => context.Open());

            var snapshotData = snapshotManager.Snapshots.Last();
            var resultDomainSnapshot = domainSnapshot;

            // DNs are resolved only when at least one context is a SnapshotUploader.
            DirectorySnapshot(snapshotData, resultDomainSnapshot, new CompositeSnapshotUploader(contexts.ToArray()),
                contexts.Any(context => context is SnapshotUploader));

            // DirectorySnapshot has already disposed the composite, and with it every disposable
            // context, before Close runs here. Close is not reached if DirectorySnapshot throws.
            contexts.ForEach(context => context.Close());
        }
    }

    private void DirectorySnapshot(SnapshotInformation snapshotInformation, DomainSnapshot domainSnapshot, ISnapshotUploader uploader, 
        bool useDNs)
    {
        using (var perf = new TimeDiagnostic("AIC.SITService: Snapshotting to database"))
        {
            // A using on a null reference is allowed. The composite's Dispose then disposes each
            // inner uploader that implements IDisposable.
            using (uploader as IDisposable)
            {
                var attrProcessor =
                    new DnToNt4AttributeProcessor(m_Repository.Common.SitServiceUpdaterSettingsDirectory,
                        domainSnapshot.DomainInfo.NetBiosName, domainSnapshot.Storage, new SitServiceAttributeProcessor(new SitAttributeProcessor(m_ActiveDirectoryCommonSettings.ScopeSettings.Name)), m_SitServiceUpdaterSettings.UseDnToNt4Cache);
                IOmitListProvider omitListProvider = new OmitListProvider(
                  m_ActiveDirectoryCommonSettings.ScopeSettings.Name,
                  m_Repository.Common.SitServiceUpdaterSettingsDirectory);

                IReadContextHandler readContextHandler = null;
                IReadContextSource readContextSource = null;
                // Without DNs, the read-context handler passed to SnapshotToDB stays null, and no
                // snapshot time is recorded afterwards.
                if (useDNs)
                {
                    readContextSource = GetMembershipProvider(domainSnapshot, omitListProvider);
                    readContextHandler = readContextSource.GetReadContextHandler();
                }

                var scopeName = m_ActiveDirectoryCommonSettings.ScopeSettings.Name;
                var snapshotToDb = new SnapshotToDB(scopeName, DirectorySchema.GetDefaultSchema(), null,
                    attrProcessor, omitListProvider, null, readContextHandler);
                // The session is a zero session stamped with the current UTC time. Thread priority
                // and both batch sizes come from the updater settings.
                new SnapshotProcessor(m_SitServiceUpdaterSettings.ThreadPriority, m_SitServiceUpdaterSettings.SnapshotObjectsBatchSize, m_SitServiceUpdaterSettings.SnapshotObjectsIntermediateBatchSize).SnapshotToDatabase(
                    domainSnapshot.Stream.Name, m_ActiveDirectoryCommonSettings.ScopeSettings.Name,
                    new ConfRepSession {ZeroSession = true, SessionDate = DateTime.UtcNow}, uploader, snapshotToDb, null);

                // The time of the snapshot is set only after the whole snapshot has been
                // processed.
                if (readContextSource != null)
                {
                    readContextSource.SetSnapshotTime(snapshotInformation.TimeOfSnapshot);
                }
            }
        }
    }

    internal void AddUploadRule(ISnapshotUploadFilter processor)
    {
        m_MembershipProcessors.Add(processor);
    }

    private IReadContextSource GetMembershipProvider(DomainSnapshot domainSnapshot, IOmitListProvider omitListProvider)
    {
        // If either reporting or state-in-time is disabled, an EmptyContextHandler replaces the
        // calculator.
        if (!m_ActiveDirectoryCommonSettings.ReportingSettings.Enabled ||
            !m_ActiveDirectoryCommonSettings.AuditSystemCommonSettings.StateInTimeSettings.Enabled)
        {
            Trace.TraceInformation("Nt4 Sid processing will be disabled.");
            return new EmptyContextHandler();
        }

        // The calculator reads the GUID and primary-group user storages of the same domain
        // snapshot that is being uploaded.
        return new SnapshotCalculator(m_Logger, m_ActiveDirectoryCommonSettings.ScopeSettings.Name, m_Repository.Common.SettingsDirectory, m_Repository.DataRiskAssessment, omitListProvider, domainSnapshot.Storage.ObjectGuidStorage, domainSnapshot.Storage.PrimaryGroupUsersStorage);
    }
}
