/*
 * Declares the factory that assembles a database facade for one container. GetParameters bundles
 * the container id with configuration and session providers, a status registrator, a maintainer,
 * an impersonation runner, a collection data storage and three context-creation policies into one
 * parameter object, which GetDatabaseFacade then turns into the facade. The other methods build
 * those collaborators, so a caller can obtain each one from this factory before passing it to
 * GetParameters.
 */
namespace Ellavan.Spa.Common.Sit.Database
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Common.SitLib.Upload.Importer;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Impersonation;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.Database.Bulk;
    using Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer;
    using Ellavan.Spa.Common.Sit.Database.ImpersonationRunner;
    using Ellavan.Spa.Common.Sit.StatusStorage;
    using Ellavan.Spa.Common.Sit.Task.Container;   
    internal interface IDatabaseFacadeFactory
    {
        IDatabaseFacade GetDatabaseFacade(DatabaseFacade.IParameters p);
        /// <summary>
        /// The historical handler policy takes an extra DateTime type argument beyond the host item
        /// keys that the zero-session policy takes.
        /// </summary>
        DatabaseFacade.IParameters GetParameters(Guid containerId,
            IProvider<ContainerConfiguration> containerConfigProvider,
            IRefreshableProvider<Dictionary<Guid, ContainerConfiguration>> containerConfigsProvider,
            IProvider<IContainerSessionsExtended> containerSessionsExtendedProvider,
            IProvider<IContainerSessions> containerSessionsProvider,
            ICommonStatus statusRegistrator,
            IDatabaseMaintainer databaseMaintainer,
            IImpersonationContextRunner impersonationContextRunner,
            CollectionDataStorage collectionDataStorage,
            IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, IEnumerable<HostItemKey>> zeroSessionImportHandlerFactory,
            IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> historicalSessionImportHandlerFactory,
            IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> databaseContextLockProvider);

        IImpersonationContextRunner GetImpersonationContextRunner(ImpersonationCache impersonationCache);

        /// <summary>
        /// Both session import handler factories are bound to one container id and report through
        /// the status registrator they are given.
        /// </summary>
        IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, IEnumerable<HostItemKey>> GetZeroSessionImportHandlerFactory(Guid containerId, ICommonStatus statusRegistrator);

        IContextCreationPolicy<SessionImportEventHandler.ISessionImportHandler, DateTime, IEnumerable<HostItemKey>> GetHistoricalSessionImportHandlerFactory(Guid containerId, ICommonStatus statusRegistrator);

        IDatabaseMaintainer GetDatabaseMaintainer();

        /// <summary>
        /// The lock provider is built from common configuration and yields a lock policy keyed by
        /// DbKey for each DbOperation.
        /// </summary>
        IContextCreationPolicy<IContextLockPolicy<DbKey>, DbOperation> GetDatabaseContextLockProvider(IProvider<CommonConfiguration> commonConfigProvider);
    }
}
