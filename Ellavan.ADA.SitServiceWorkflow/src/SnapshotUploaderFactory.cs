/*
 * Decides whether a snapshot needs uploading and builds the context that uploads it. Both steps
 * use one repository created in the constructor. The dirty check asks an AicDirtySnapshotValidator
 * over the repository base directory. The contexts returned are AicUploaderAdapter instances
 * around an AicSnapshotUploader, not the SQLite-based SnapshotUploader.
 */
using Ellavan.Common.StateInTimeUpload;
using Ellavan.ADA.AicIntegration;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal sealed class SnapshotUploaderFactory : ISnapshotUploadFilter
{
    private readonly ScopeCommonSettings m_scopeCommonSettings;
    private readonly CommonSettings m_commonSettings;
    private readonly Repository m_repository;

    public SnapshotUploaderFactory(ScopeCommonSettings scopeCommonSettings, CommonSettings commonSettings)
    {
        m_scopeCommonSettings = scopeCommonSettings;
        m_commonSettings = commonSettings;
        m_repository = RepositoryFactory.CreateStaRepository(commonSettings.AuditArchive, scopeCommonSettings);
    }

    public bool ShouldUpload(SnapshotInformation snapshot)
    {
        // A new validator and repository manager are built on every call, so no state carries over
        // between snapshots.
        return new AicDirtySnapshotValidator(new AicSnapshotRepositoryManager(m_repository.BaseDirectory)).IsDirty(snapshot);
    }

    public ISnapshotUploaderContext CreateUploaderContext(SnapshotInformation snapshot, DomainSnapshot domainSnapshot)
    {
        // The adapter owns the new uploader and disposes it when the context is closed.
        return new AicUploaderAdapter(
            new Ellavan.ADA.AicIntegration.AicSnapshotUploader(
                snapshot,
                domainSnapshot,
                m_commonSettings,
                m_repository));
    }
}
