/*
 * Supplies the SQL-audit pieces for a shared manager service factory by overriding its hooks: a
 * snapshot collector host, item configuration conversion, per-container database facades, and
 * snapshot-reader registrations for local and remote session stores. Two name lists, one of server
 * versions and one of unreadable audits, are read from files beside the executing assembly and
 * passed to the collector. Most configuration and session providers are wrapped with
 * AddThrowingAbortOperationExceptionProxy, each tagged with a ServiceConstants operation type. A
 * static entry point builds an operation force consumer whose data path comes from a registry
 * resolver, or from a default resolver if that fails.
 */
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Collect.Collector;
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Configuration.Reader;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.Database;
using Ellavan.Common.Sit.Database.Bulk;
using Ellavan.Common.Sit.Impersonation;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Manager.Collect;
using Ellavan.Common.Sit.Manager.Configuration;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.RefreshableProvider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.Configuration;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Factory;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Tracer.Factory;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Sit.Manager.Collect;
using Ellavan.SQLA.Sit.Manager.Configuration;
using Ellavan.SQLA.Sit.Manager.Database;
using Ellavan.SQLA.Sit.Snapshot.Impersonation;
using Ellavan.SQLA.Sit.Snapshot.Reader;
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Sit.Manager
{
    public class SqlaSitManagerServiceFactory : BaseSitManagerServiceFactory
    {
        /// <summary>
        /// File-backed list of server versions, handed to the collector host.
        /// </summary>
        private readonly IProvider<IEnumerable<string>> sqlServerVersionsProvider;
        /// <summary>
        /// File-backed list of unreadable-audit entries, handed to the collector host alongside the
        /// versions list.
        /// </summary>
        private readonly IProvider<IEnumerable<string>> sqlServerUnreadbaleAuditProvider;
        /// <summary>
        /// One proxy instance serves both the SitEventWriter override and the collector host, so
        /// both write through the same writer.
        /// </summary>
        private readonly Ellavan.Common.Sit.Status.EventViewer.Proxy.SitEventWriterRefreshableProxy sitEventWriter;
        private readonly TimeSpan logThrottlingPeriod;

        /// <summary>
        /// The base class receives a TracerFactory built from tracerCreationPolicy; later overrides
        /// use the inherited tracerFactory for item and container tracers.
        /// </summary>
        public SqlaSitManagerServiceFactory(ICreationPolicy<string, Ellavan.Common.Sit.Tracer.ITracer> tracerCreationPolicy, ICreationPolicy<IConfigServer> configServerCreationPolicy, ICreationPolicy<Ellavan.Common.Sit.Status.EventViewer.ISitEventWriter> sitEventWriterCreationPolicy, Func<string, bool> checkItemTypeFunc, bool enableDebugLogging, TimeSpan logTrottlingPeriod)
            : base(new TracerFactory(tracerCreationPolicy), configServerCreationPolicy, checkItemTypeFunc, enableDebugLogging)
        {
            // The reader is built inside a lambda that uses the inherited
            // fileOperatorsForReadableData. Its path joins the executing assembly directory with a
            // file name from ServiceConstants.
            sqlServerVersionsProvider = new LazyInitializationProvider<IEnumerable<string>>(() =>
                new OmitFileReader(fileOperatorsForReadableData.Path.Combine(
                    fileOperatorsForReadableData.Path.GetExecutingAssemblyDirectory(), ServiceConstants.SqlServerVersionsFileName()),
                    fileOperatorsForReadableData.File));
            sqlServerUnreadbaleAuditProvider = new LazyInitializationProvider<IEnumerable<string>>(() =>
                new OmitFileReader(fileOperatorsForReadableData.Path.Combine(
                    fileOperatorsForReadableData.Path.GetExecutingAssemblyDirectory(), ServiceConstants.SqlServerUnreadableAuditFileName()),
                    fileOperatorsForReadableData.File));
            // Built only from the creation policy; the proxy decides when to create the underlying
            // writer.
            sitEventWriter = new Ellavan.Common.Sit.Status.EventViewer.Proxy.SitEventWriterRefreshableProxy(sitEventWriterCreationPolicy);
            logThrottlingPeriod = logTrottlingPeriod;
        }

        protected override string AuditedSystemId => AuditedSystemDeclaration.Sqla.ToString();

        protected override TimeSpan LogThrottlingPeriod => logThrottlingPeriod;

        protected override IConfigurationDefaults ConfigurationDefaults => DefaultConfigurationProvider.GetInstance();

        protected override Ellavan.Common.Sit.Status.EventViewer.ISitEventWriter SitEventWriter => sitEventWriter;

        /// <summary>
        /// The remote storage path from the remote sessions configuration is adapted to a string
        /// provider and passed as the agentIdProvider argument of the static CreatePathProvider.
        /// </summary>
        protected override IPathProvider CreatePathProvider(Parameters parameters) =>
            CreatePathProvider(parameters.ConfigurationProvider.RemoteSessionsConfigurationProvider
                .Adapt((RemoteSessionsConfiguration configuration) => configuration.RemoteStoragePath)
                .AddThrowingAbortOperationExceptionProxy(ServiceConstants.ConfigurationOperationType()));

        /// <summary>
        /// The item configuration provider gets a per-key tracer function, so each item resolves
        /// its own main tracer from tracerFactory on request.
        /// </summary>
        protected override ICollector CreateCollectorCore(Parameters parameters) =>
            new SqlaSnapshotCollectorHost(parameters.ConfigurationProvider.GetItemConfigurationProvider(new ProviderFunction<ItemKey, Ellavan.Common.Sit.Tracer.ITracer>(key =>
                tracerFactory.GetItemMainTracer(key))), sqlServerVersionsProvider, sqlServerUnreadbaleAuditProvider, sitEventWriter);

        /// <summary>
        /// Conversion defaults come from the same DefaultConfigurationProvider instance that
        /// ConfigurationDefaults exposes.
        /// </summary>
        protected override IConverter<Ellavan.Common.Sit.Configuration.RawConfigurationData.ItemAndContainerNodesPair, ItemConfiguration> CreateItemConfigurationConverter(Parameters parameters)
            => new ItemConfigurationConverter(DefaultConfigurationProvider.GetInstance().ItemConfiguration);

        /// <summary>
        /// Builds a new facade for each container key. Each provider is narrowed to that key, and
        /// the container data storage is mapped to the ZeroSessionUploadedSnapshotsWithStatus
        /// getter and the SetZeroSessionUploadedSnapshots setter.
        /// </summary>
        protected override ICreationPolicy<ContainerKey, IContainerDatabaseFacade> CreateContainerDatabaseFacadeCreationPolicy(Parameters parameters) =>
                    new FunctionCreationPolicy<ContainerKey, IContainerDatabaseFacade>((containerKey) => new SqlaContainerDatabaseFacade(containerKey, parameters.ConfigurationProvider.ContainerDatabaseConfigurationProvider
                        .AdaptContext(containerKey)
                        .AddThrowingAbortOperationExceptionProxy(ServiceConstants.ConfigurationOperationType()), //container database configuration provider
                        parameters.ImpersonationCache,
                        tracerFactory.GetContainerContextTracer(containerKey, "SqlaContainerDatabaseFacade"),
                        parameters.LocalStorageCollectorSessionsProvider.AdaptZeroSession(containerKey).AddThrowingAbortOperationExceptionProxy(ServiceConstants.ZeroSessionOperationType()), //zero session provider
                        parameters.BulkManager, //bulk manager
                        parameters.RemoteStorageCollectorSessionsProvider.AdaptContainerSession(containerKey).AddThrowingAbortOperationExceptionProxy(ServiceConstants.RemoteStorageContainerSessionOperationType()), //collector session provider
                        parameters.ZeroSessionSnapshotSynchronizer, //snapshot synchronizer
                        parameters.ContainerDataStorage.AdaptContext(containerKey) //container data storage
                        .Adapt((data) => data.ZeroSessionUploadedSnapshotsWithStatus, //containerDataProvider map to ZeroSessionUploadedSnapshots
                        (data, value) => data.SetZeroSessionUploadedSnapshots(value)))
                );

        protected override IRefreshProvider<ICollectorSessionsExtended> GetLocalStorageCollectorSessionsProvider(Parameters parameters)
        {
            // Registers plain SnapshotReader creation by path on LocalSessionsFactory before the
            // base method runs, so the policy is already in place when the base builds the local
            // sessions provider.
            LocalSessionsFactory.RegistrateSnapshotReaderCreationPolicy(new FunctionCreationPolicy<string, ISnapshotReader>((path) => new SnapshotReader(path)));
            return base.GetLocalStorageCollectorSessionsProvider(parameters);
        }
        protected override IRefreshProvider<ICollectorSessions> GetRemoteStorageCollectorSessionsProvider(Parameters parameters)
        {
            // Registers a decorator that wraps each remote snapshot reader with an impersonation
            // policy. As with the local case, this happens before the base call.
            RemoteSessionsFactory.RegistrateSnapshotReaderImpersonationDecoratorCreationPolicy<ISnapshotReader>(
                (reader, impersonationPolicy) => new SnapshotReaderImpersonationDecorator(reader, impersonationPolicy));
            return base.GetRemoteStorageCollectorSessionsProvider(parameters);
        }

        /// <summary>
        /// Static, so it needs no factory instance; the audited system id is the same Sqla value
        /// the AuditedSystemId override returns.
        /// </summary>
        public static IDisposableConsumer<List<Ellavan.Common.Sit.OperationService.Keys.OperationKey>> GetSqlaOperationForceConsumer()
        {
            return GetForceConsumer(AuditedSystemDeclaration.Sqla.ToString(), GetPathProvider().GetOperationForcerDataPath());
        }

        /// <summary>
        /// The agent-id provider throws NotSupportedException when read, so this path provider
        /// works only for paths that never ask for an agent id, such as the operation forcer data
        /// path used above.
        /// </summary>
        private static IPathProvider GetPathProvider() =>
            CreatePathProvider(new ProviderFunction<string>(() => throw new NotSupportedException()));

        /// <summary>
        /// The third DataPathProvider argument is passed as null.
        /// </summary>
        private static IPathProvider CreatePathProvider(IProvider<string> agentIdProvider) =>
            new DataPathProvider(GetDataPathResolver(), agentIdProvider, null);

        /// <summary>
        /// Any exception from the registry-based resolver makes the method fall back to
        /// DefaultDataPathResolver.Instance.
        /// </summary>
        private static IDataPathResolver GetDataPathResolver()
        {
            try { return RegistryDataPathResolver.CreateInstance(); }
            catch (Exception) { return DefaultDataPathResolver.Instance; }
        }
    }
}
