/*
 * Builds two SQLite databases for one snapshot. A snapshot database is filled through an inner
 * SqliteSnapshotUploader as objects are appended. A membership database is built at Close from the
 * domain snapshot storage and the member ids gathered during upload. The constructor already opens
 * the snapshot connection, creates the schema and indexes and writes domain info, so Open only
 * sets a flag. Both databases are written to temp files and moved over the final paths only at the
 * end of Close, followed by saving the snapshot time as current.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;

using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.SitServiceWorkflow;
using Ellavan.ADA.SitServiceWorkflow.SnapshotUploading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.IO;
using Ellavan.Common.StateInTimeUpload;

/// <summary>
/// Appends and Commit are valid only between construction and Close, because Close shuts the shared
/// connection.
/// </summary>
internal sealed class SnapshotUploader : ISnapshotUploaderContext, ISnapshotUploader
{
    private readonly ScopeCommonSettings m_scopeCommonSettings;
    private readonly CommonSettings m_commonSettings;
    private readonly Repository m_repository;
    private readonly StoragePaths m_pathBuilder;
    private readonly SnapshotInformation m_snapshot;
    private readonly SitServiceUpdaterSettings m_sitServiceUpdaterSettings;
    private readonly SchemeDefinition m_schemeDefinition;
    private readonly SchemeMappings m_groupsRowCreator;
    private readonly SchemeMappings m_usersRowCreator;
    /// <summary>
    /// The final paths come from m_pathBuilder for the snapshot name. The temp paths are derived
    /// from them and hold the data until Close moves it.
    /// </summary>
    private string m_snapshotFilePath;
    private string m_membershipFilePath;
    private string m_tempSnapshotFilePath;
    private string m_tempMemberShipFilePath;
    private readonly DomainSnapshot m_domainSnapshot;
    private SQLiteConnection m_connection;
    /// <summary>
    /// This builder is shared with the inner uploader and read by Close to choose which groups get
    /// membership rows.
    /// </summary>
    private MembershipGraphBuilder m_membershipGraphBuilder;
    private ISnapshotUploader m_snapshotUploader;
    private bool m_isOpen;

    public SnapshotUploader(SnapshotInformation snapshot, DomainSnapshot domainSnapshot, ScopeCommonSettings scopeCommonSettings, CommonSettings commonSettings)
    {
        m_scopeCommonSettings = scopeCommonSettings;
        m_commonSettings = commonSettings;
        // Three scheme objects are loaded from the same settings directory: m_groupsRowCreator and
        // m_usersRowCreator for the membership database, and m_schemeDefinition for the snapshot
        // database.
        m_repository = RepositoryFactory.CreateStaRepository(commonSettings.AuditArchive, scopeCommonSettings);
        m_snapshot = snapshot;
        var schemeProvider = new ObjectSchemeProvider(m_repository.Common.SitServiceUpdaterSettingsDirectory);
        m_groupsRowCreator = schemeProvider.LoadScheme();
        var schemeDefinition = new ObjectSchemeDefinition(m_repository.Common.SitServiceUpdaterSettingsDirectory);
        m_usersRowCreator = schemeDefinition.LoadScheme();
        var schemeLoader = new ObjectSchemeLoader(m_repository.Common.SitServiceUpdaterSettingsDirectory);
        m_schemeDefinition = schemeLoader.Load();
        m_pathBuilder = new StoragePaths(m_repository.BaseDirectory);
        var settingsStore = new SitServiceSettingsStore(m_repository.Common.SettingsDirectory);
        m_sitServiceUpdaterSettings = settingsStore.LoadSettings();
        m_domainSnapshot = domainSnapshot;
        // Initialize needs every field above, so it must stay the last step.
        Initialize();
    }

    private void Initialize()
    {
        m_snapshotFilePath = m_pathBuilder.GetConfigFilePath(m_snapshot.Name);
        m_membershipFilePath = m_pathBuilder.GetLogFilePath(m_snapshot.Name);
        m_tempSnapshotFilePath = FileHelper.GetTempFilePathByFile(m_snapshotFilePath);
        m_tempMemberShipFilePath = FileHelper.GetTempFilePathByFile(m_membershipFilePath);
        // The connection points at the temp file, and the file is created if it does not exist.
        m_connection = BuildConnection(m_tempSnapshotFilePath);
        m_connection.Open();
        var databaseInitializer = new DatabaseInitializer(m_connection, m_schemeDefinition);
        // The schema has to exist before the index and the domain info row are written.
        databaseInitializer.Initialize();
        CreateUsersTableIndex(m_connection);
        UploadDomainInfo(m_connection, m_domainSnapshot.DomainInfo);
        m_membershipGraphBuilder = new MembershipGraphBuilder();
        // The inner uploader uses the same open connection, so Close must not run while appends
        // are still in progress.
        m_snapshotUploader = new SqliteSnapshotUploader(m_connection, m_schemeDefinition, m_domainSnapshot.DomainInfo.NetBiosName, m_membershipGraphBuilder);
    }

    public bool IsOpen => m_isOpen;

    private void SetOpenState(bool isOpen)
    {
        m_isOpen = isOpen;
    }

    public void Append(IConfRepObject confRepObject)
    {
        m_snapshotUploader.Append(confRepObject);
    }

    public void Append(HierarchicalData hierarchicalData)
    {
        m_snapshotUploader.Append(hierarchicalData);
    }

    public void Close()
    {
        SetOpenState(false);
        // The snapshot file has to be closed before it can be moved further down.
        m_connection.Close();
        using (SQLiteConnection membershipConnection = BuildConnection(m_tempMemberShipFilePath))
        {
            membershipConnection.Open();
            var schemaInitializer = new SchemaInitializer(membershipConnection, m_groupsRowCreator, m_usersRowCreator);
            schemaInitializer.Initialize();
            CreateMembershipTableIndex(membershipConnection);
            // If anything here throws, the final files have not been touched yet, because deletion
            // and moves come after.
            TransferDataFromSnapshotToMembershipDb(membershipConnection, m_domainSnapshot.Storage, m_domainSnapshot.DomainInfo, m_membershipGraphBuilder);
        }

        // File.Move fails when the target exists, so any older copy is deleted first.
        if (File.Exists(m_snapshotFilePath))
        {
            Trace.TraceInformation("File '{0}' is already exist. It will be deleted.", m_snapshotFilePath);
            File.Delete(m_snapshotFilePath);
        }

        if (File.Exists(m_membershipFilePath))
        {
            Trace.TraceInformation("File '{0}' is already exist. It will be deleted.", m_membershipFilePath);
            File.Delete(m_membershipFilePath);
        }

        Trace.TraceInformation("Moving file '{0}' to '{1}'.", m_tempSnapshotFilePath, m_snapshotFilePath);
        File.Move(m_tempSnapshotFilePath, m_snapshotFilePath);
        Trace.TraceInformation("File '{0}' was moved to '{1}'.", m_tempSnapshotFilePath, m_snapshotFilePath);
        Trace.TraceInformation("Moving file '{0}' to '{1}'.", m_tempMemberShipFilePath, m_membershipFilePath);
        File.Move(m_tempMemberShipFilePath, m_membershipFilePath);
        Trace.TraceInformation("File '{0}' was moved to '{1}'.", m_tempMemberShipFilePath, m_membershipFilePath);
        var settingsStore = new SnapshotSettingsStore(m_repository.SitService);
        // The snapshot time is recorded only after both files are in place.
        settingsStore.SaveSettings(new SnapshotUpdatingSettings { CurrentSanpshot = m_snapshot.TimeOfSnapshot });
    }

    public void Commit()
    {
        m_snapshotUploader.Commit();
    }

    public void Open()
    {
        SetOpenState(true);
    }

    public void Refresh()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns an unopened connection, and the caller opens and disposes it. FailIfMissing is false
    /// so a new database file is created.
    /// </summary>
    private static SQLiteConnection BuildConnection(string filePath)
    {
        var stringBuilder = new SQLiteConnectionStringBuilder();
        stringBuilder.DataSource = filePath;
        stringBuilder.FailIfMissing = false;
        stringBuilder.ReadOnly = false;
        stringBuilder.SyncMode = SynchronizationModes.Normal;
        var connection = new SQLiteConnection(stringBuilder.ToString());

        return connection;
    }

    private void TransferDataFromSnapshotToMembershipDb(SQLiteConnection snapshotDbConnection, SnapshotStorageHolder holder, DomainInfo domainInfo, MembershipGraphBuilder graphBuilder)
    {
        Trace.TraceInformation("Start building membership database");
        var sw = new Stopwatch();
        sw.Start();
        IGroupCreator groupCreator = new GroupCreator(m_groupsRowCreator);
        IMemberCreator memberCreator = new MemberFactory(m_usersRowCreator);
        IOmitListProvider omitListProvider = new OmitListProvider(m_scopeCommonSettings.Name, m_repository.Common.SitServiceUpdaterSettingsDirectory);
        // The provider is disposed when this block ends, so WriteGroups must finish inside it.
        using (var provider = new LightweightExpandedMembershipProvider(holder.ObjectGuidStorage, groupCreator, memberCreator, omitListProvider))
        {
            // Primary-group users are read from the snapshot storage together with the expanded
            // membership from the object GUID storage.
            var membershipProvider = new GroupMembershipProvider(holder.PrimaryGroupUsersStorage, provider, memberCreator, omitListProvider, true);
            var attributeProcessor = new SitServiceAttributeProcessor(new SitAttributeProcessor(m_scopeCommonSettings.Name));
            // Rows go to whichever connection is passed in; Close passes the membership database
            // connection. Writes are batched by the size taken from the updater settings.
            var nestedSetsWriter = new NestedSetsWriter(
                snapshotDbConnection,
                membershipProvider,
                m_groupsRowCreator,
                m_usersRowCreator,
                domainInfo.NetBiosName,
                m_sitServiceUpdaterSettings.MembershipRecordsBatchSize,
                attributeProcessor);
            nestedSetsWriter.WriteGroups(graphBuilder.CollectMemberIds());
        }

        sw.Stop();
        Trace.TraceInformation("End building membership database. Build time {0} mls. {1} min", sw.ElapsedMilliseconds, sw.Elapsed.TotalMinutes);
    }

    private static void UploadDomainInfo(SQLiteConnection dbConnection, DomainInfo domainInfo)
    {
        Trace.TraceInformation("Start uploading domain info.");
        var sw = new Stopwatch();
        sw.Start();
        var uploader = new DomainInfoUploader(dbConnection);
        uploader.Upload(domainInfo);
        sw.Stop();
        Trace.TraceInformation("End uploading domain info. Uploading time: {0} mls. {1} min", sw.ElapsedMilliseconds, sw.Elapsed.TotalMinutes);
    }

    private void CreateUsersTableIndex(SQLiteConnection dbConnection)
    {
        var sw = new Stopwatch();
        sw.Start();
        // Runs on the snapshot database using the index list from m_schemeDefinition.
        var indexCreator = new IndexCreator(dbConnection, "ux_AuditUserReference_Sid", m_schemeDefinition.GetIndexes());
        indexCreator.CreateIndexes();
        sw.Stop();
        Trace.TraceInformation("End creating index for membership table. Creating time {0} mls. {1} min", sw.ElapsedMilliseconds, sw.Elapsed.TotalMinutes);
    }

    private void CreateMembershipTableIndex(SQLiteConnection dbConnection)
    {
        var sw = new Stopwatch();
        sw.Start();
        // Two index sets are created on the membership database, one from each row scheme, after
        // its schema has been initialized.
        var indexCreator = new IndexCreator(dbConnection, "ux_TMemberStaging_Member", m_groupsRowCreator.GetIndexes());
        indexCreator.CreateIndexes();
        var indexCreator2 = new IndexCreator(dbConnection, "ux_TMemberStaging_groupMember", m_usersRowCreator.GetIndexes());
        indexCreator2.CreateIndexes();
        sw.Stop();
        Trace.TraceInformation("End creating index for membership table. Creating time {0} mls. {1} min", sw.ElapsedMilliseconds, sw.Elapsed.TotalMinutes);
    }
}
