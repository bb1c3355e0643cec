// Written from its caller (SqlaSitManagerServiceFactory) and the base it completes
// (ContainerDatabaseFacadeBase): the reporting-database facade of one SQL Server container, lost from
// Ellavan.SQLA.Sit.Manager. Each item's snapshot is imported by 153's importer (ImportTaskFactory);
// the session and database managers are SitLib's, on the container's connection settings.
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Database.Configuration;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.SnapshotHolder;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.SQLA.Sit.Snapshot.Reader;
using ICancellationToken = Ellavan.Common.Sit.Cancellation.ICancellationToken;
using IBulkInitiator = Ellavan.Common.Sit.Database.Bulk.IBulkInitiator;
using ITraceLogger = Ellavan.Common.SitLib.Utils.ITraceLogger;

namespace Ellavan.SQLA.Sit.Manager.Database
{
    internal sealed class SqlaContainerDatabaseFacade : ContainerDatabaseFacadeBase
    {
        // The SQL Server snapshots name no ACL type with a foreign key to an object.
        private static readonly AclForeignKeyInfo AclForeignKeys = new AclForeignKeyInfo(new int[0], new int[0]);

        public SqlaContainerDatabaseFacade(ContainerKey containerKey, IProvider<DatabaseConfiguration> configurationProvider, ImpersonationCache impersonationCache, ITracer tracer,
            IProvider<IZeroSession> zeroSessionProvider, IBulkManager<BulkInitContext> bulkManager, IProvider<IContainerSessions> remoteSessionsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer, IStorage<IReadOnlyDictionary<ZeroSessionSnapshotKey, StatusLevel>> zeroSessionUploadedSnapshotsWithStatus)
            : base(tracer, containerKey, configurationProvider, impersonationCache, zeroSessionProvider, bulkManager, remoteSessionsProvider,
                zeroSessionSnapshotsSynchronizer, zeroSessionUploadedSnapshotsWithStatus)
        {
        }

        protected override IImport GetFullImporter(ImportSessionConfiguration isc, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker, ICancellationToken cancellationToken)
        {
            var token = new CancellationTokenAdapter(cancellationToken);
            return new SqlaFullImport(isc, dbc, it, bulker, new SnapshotItemImporter(token, Trace), AclForeignKeys, Trace, token);
        }

        protected override IImport GetIncrementalImporter(ImportSessionConfiguration isc, IncrementalImportConfiguration iic, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker, ICancellationToken cancellationToken)
        {
            var token = new CancellationTokenAdapter(cancellationToken);
            return new SqlaIncrementalImport(isc, iic, dbc, it, bulker, new SnapshotItemImporter(token, Trace), AclForeignKeys, Trace, token);
        }

        protected override IConfSessionManager GetSessionManager(DatabaseConfiguration databaseConfiguration, ICancellationToken cancellationToken, ITracer tracer)
        {
            ConnectionConfiguration connection = databaseConfiguration.ConnectionConfiguration;
            return new ConfSessionManagerAdapter(GetConnectionString(connection), databaseConfiguration.UploadConfiguration.ContainerName, containerKey.Id,
                GetImpersonationContextRunner(connection), databaseConfiguration.UploadConfiguration.ConnectionTimeout, databaseConfiguration.UploadConfiguration.OperationTimeout,
                databaseConfiguration.UploadConfiguration.ProductCode, new TraceLoggerAdapterOfTracer(tracer), new CancellationTokenAdapter(cancellationToken));
        }

        protected override IConfDbManager GetDbManager(DatabaseConfiguration databaseConfiguration, ICancellationToken cancellationToken, DeadlockPriorityLevel deadlockPriority, ITracer tracer)
        {
            ConnectionConfiguration connection = databaseConfiguration.ConnectionConfiguration;
            return new ConfDbManagerAdapter(GetConnectionString(connection), GetImpersonationContextRunner(connection),
                databaseConfiguration.UploadConfiguration.ConnectionTimeout, databaseConfiguration.UploadConfiguration.OperationTimeout,
                new TraceLoggerAdapterOfTracer(tracer)) { DeadlockPriority = (int)deadlockPriority };
        }

        private ITraceLogger Trace => new TraceLoggerAdapterOfTracer(tracer);

        /// <summary>Imports one item's snapshot with 153's importer, its errors going to the import's handler.</summary>
        private sealed class SnapshotItemImporter : IItemSnapshotImport<ISnapshotHolder>
        {
            private readonly Ellavan.Common.SitLib.Utils.ICancellationToken cancellationToken;
            private readonly ITraceLogger trace;

            public SnapshotItemImporter(Ellavan.Common.SitLib.Utils.ICancellationToken cancellationToken, ITraceLogger trace)
            {
                this.cancellationToken = cancellationToken;
                this.trace = trace;
            }

            public void Import(string mpItemName, BulkDataManager bdm, ISnapshotHolder snapshot, ImportErrorEventHandler oisie)
            {
                using (ISnapshotReader reader = snapshot.GetReader<ISnapshotReader>())
                {
                    ImportTypes importer = new ImportTaskFactory().Create(mpItemName, bdm, reader, cancellationToken, trace);
                    importer.ImportErrorEvent += oisie;
                    importer.Import();
                }
            }
        }

        private sealed class SqlaFullImport : FullImport<ISnapshotHolder>
        {
            public SqlaFullImport(ImportSessionConfiguration isc, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker,
                IItemSnapshotImport<ISnapshotHolder> itemImporter, AclForeignKeyInfo afki, ITraceLogger trace, Ellavan.Common.SitLib.Utils.ICancellationToken cancellationToken)
                : base(isc, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
            {
            }

            protected override void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex)
            {
                RaiseImportErrorEvent(mpItemName, severity, ex);
            }
        }

        private sealed class SqlaIncrementalImport : IncrementalImport<ISnapshotHolder>
        {
            public SqlaIncrementalImport(ImportSessionConfiguration isc, IncrementalImportConfiguration iic, DbConnectionConfiguration dbc, ImportTask<ISnapshotHolder> it, IBulkInitiator bulker,
                IItemSnapshotImport<ISnapshotHolder> itemImporter, AclForeignKeyInfo afki, ITraceLogger trace, Ellavan.Common.SitLib.Utils.ICancellationToken cancellationToken)
                : base(isc, iic, dbc, it, bulker, itemImporter, afki, trace, cancellationToken)
            {
            }

            protected override void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex)
            {
                RaiseImportErrorEvent(mpItemName, severity, ex);
            }
        }
    }
}
