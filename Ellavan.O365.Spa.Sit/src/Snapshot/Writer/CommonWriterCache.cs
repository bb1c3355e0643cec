using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer
{
    /// <summary>
    /// This implementation caches commom consumers.
    /// </summary>
    internal class CommonWriterCache : ICommonWriter
    {
        /// <summary>
        /// Источник, который нужно кэшировать.
        /// </summary>
        private readonly ICommonWriter source;

        /// <summary>
        /// Each cache holds at most one consumer per entity kind, so every caller of a getter
        /// shares the same instance and the source getter runs only on first request.
        /// </summary>
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<Level>> levelsCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<Principal>> principalsCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<TransitPrincipal>> transitPrincipalsCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<PrincipalMembership>> principalMembershipCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<int>> principalsCanShareUsersCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<int>> principalsCanShareUsersAndAnonymousCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<string>> sharingDomainAllowListCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<string>> sharingDomainBlockListCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<Entity.Common.SiteCollection>> spoSiteCollectionCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<SnapshotProcessorInfo>> usedProcessorsCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<PrincipalToSourceRelation>> principalToSourceRelationCache;
        private readonly LazyInitializationDisposableProvider<IDisposableConsumer<WindowsActiveDirectoryPrincipalSource>> windowsActiveDirectorySourceCache;

        /// <summary>
        /// Инициализировать новый экземпляр объекта <see cref="CommonWriterCache"/>.
        /// Использовать кэширующие потребители для чтения этих записей.
        /// </summary>
        /// <param name="source">Источник, который нужно кэшировать.</param>
        public CommonWriterCache(ICommonWriter source)
        {
            // Fails fast on a null source here rather than at first use, since every cache below
            // binds a method of this source.
            this.source = source.IfNullElseReturn();

            // The source getters are passed as delegates and not called, so no consumer is opened
            // for an entity kind that is never written.
            this.levelsCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<Level>>(source.GetLevelsConsumer);
            this.principalsCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<Principal>>(source.GetPrincipalConsumer);
            this.transitPrincipalsCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<TransitPrincipal>>(source.GetTransitPrincipalConsumer);
            this.principalMembershipCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<PrincipalMembership>>(source.GetPrincipalMembershipConsumer);
            this.principalsCanShareUsersCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<int>>(source.GetPrincipalsCanShareUsersConsumer);
            this.principalsCanShareUsersAndAnonymousCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<int>>(source.GetPrincipalsCanShareUsersAndAnonymousConsumer);
            this.sharingDomainAllowListCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<string>>(source.GetSharingDomainAllowListConsumer);
            this.sharingDomainBlockListCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<string>>(source.GetSharingDomainBlockListConsumer);
            this.spoSiteCollectionCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<Entity.Common.SiteCollection>>(source.GetSiteCollecionConsumer);
            this.usedProcessorsCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<SnapshotProcessorInfo>>(source.GetUsedProcessorsConsumer);
            this.principalToSourceRelationCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<PrincipalToSourceRelation>>(source.GetPrincipalToSourceRelationConsumer);
            this.windowsActiveDirectorySourceCache = new
                LazyInitializationDisposableProvider<IDisposableConsumer<WindowsActiveDirectoryPrincipalSource>>(source.GetWindowsActiveDirectoryPrincipalSourceConsumer);
        }

        /// <summary>
        /// Вызвать такой же метод на кэшированном <see cref="source"/>.
        /// </summary>
        /// <param name="tenant">Данные МС365 тенант.</param>
        public void SetTenant(Tenant tenant)
        {
            // Setters are not cached; each call goes straight to the source, so repeated calls
            // reach the source every time.
            this.source.SetTenant(tenant);
        }

        /// <summary>
        /// Вызвать такой же метод на кэшированном <see cref="source"/>.
        /// </summary>
        /// <param name="snapshotInfo">Данные снэпшота.</param>
        public void SetSnapshotInfo(SnapshotInfo snapshotInfo)
        {
            this.source.SetSnapshotInfo(snapshotInfo);
        }

        /// <summary>
        /// Вызвать такой же метод на кэшированном <see cref="source"/>.
        /// </summary>
        public void SetCommonMetrics(CommonMetrics commonMetrics)
        {
            this.source.SetCommonMetrics(commonMetrics);
        }

        /// <summary>
        /// Вернуть кэшированный потребитель для записи объектов <see cref="Level"/>.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов <see cref="Level"/>.</returns>
        public IDisposableConsumer<Level> GetLevelsConsumer()
        {
            // The first call creates the consumer through the source; later calls return that same
            // instance, so callers must not dispose it themselves or other callers would keep
            // writing to a disposed consumer.
            return this.levelsCache.Get();
        }

        /// <summary>
        /// Вернуть кэшированный потребитель для записи объектов <see cref="Principal"/>.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов <see cref="Principal"/>.</returns>
        public IDisposableConsumer<Principal> GetPrincipalConsumer()
        {
            // Same cached instance on every call; disposal belongs to this wrapper.
            return this.principalsCache.Get();
        }

        /// <summary>
        /// Вернуть кэшированный потребитель для записи объектов <see cref="PrincipalMembership"/>.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов <see cref="PrincipalMembership"/>.</returns>
        public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
        {
            return this.principalMembershipCache.Get();
        }

        /// <summary>
        /// Вернуть кэшированный потребитель для записи объектов по мере их необходимости.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов по мере их необходимости.</returns>
        public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
        {
            // Same cached instance on every call; disposal belongs to this wrapper.
            return this.transitPrincipalsCache.Get();
        }
        /// <summary>
        /// Вернуть кэшированный потребитель по запросу непустого множества 
        /// пользоватлей которые могут делиться файлами (COUNT > 0).
        /// </summary>
        /// <returns>Кэшированный потребитель потребитель по запросу непустого множества 
        /// пользоватлей которые могут делиться файлами (COUNT > 0)</returns>
        public IDisposableConsumer<int> GetPrincipalsCanShareUsersConsumer()
        {
            // Shares the int element type with the next getter but uses its own cache, so the two
            // identifier streams never mix.
            return this.principalsCanShareUsersCache.Get();
        }

        /// <summary>
        ///  Вернуть кэшированный потребитель по запросу непустого множества завешенных ресурсов,
        ///  которые могут делиться и с пользователями и с анонимными пользователями(COUNT > 0).
        /// </summary>
        /// <returns> Кэшированный потребитель по запросу непустого множества завешенных ресурсов,
        /// которые могут делиться и с пользователями и с анонимными пользователями(COUNT > 0)</returns>
        public IDisposableConsumer<int> GetPrincipalsCanShareUsersAndAnonymousConsumer()
        {
            return this.principalsCanShareUsersAndAnonymousCache.Get();
        }
        /// <summary>
        /// Вернуть кэшированный потребитель по запросу белого списка доменов.
        /// </summary>
        /// <returns>Кэшированного потребитель по запросу белого списка доменов.</returns>
        public IDisposableConsumer<string> GetSharingDomainAllowListConsumer()
        {
            // Shares the string element type with the block list getter but uses its own cache, so
            // the two lists stay separate.
            return this.sharingDomainAllowListCache.Get();
        }

        /// <summary>
        /// Вернуть кэшированный потребитель по запросу черного списка доменов.
        /// </summary>
        /// <returns>Кэшированного потребитель по запросу черного списка доменов.</returns>
        public IDisposableConsumer<string> GetSharingDomainBlockListConsumer()
        {
            return this.sharingDomainBlockListCache.Get();
        }

        /// <summary>
        /// Вернуть кэшированный потребитель для записи объектов по мере их необходимости.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов по мере их необходимости.</returns>
        public IDisposableConsumer<Entity.Common.SiteCollection> GetSiteCollecionConsumer()
        {
            return this.spoSiteCollectionCache.Get();
        }

        /// <summary>
        /// Вернуть кэшированный потребитель для записи объектов по мере их необходимости.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов по мере их необходимости.</returns>
        public IDisposableConsumer<SnapshotProcessorInfo> GetUsedProcessorsConsumer()
        {
            return this.usedProcessorsCache.Get();
        }
        /// <summary>
        /// Получить кешируемый потребитель для записи объектов
        /// зависимости глобальных групп безопасности от усточников безопасности.
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов по мере их необходимости.</returns>
        public IDisposableConsumer<PrincipalToSourceRelation> GetPrincipalToSourceRelationConsumer()
        {
            return this.principalToSourceRelationCache.Get();
        }

        /// <summary>
        /// Получить кешируемый потребитель для записи объектов
        /// Windows Active-Directory источников безопасности
        /// </summary>
        /// <returns>Кэшированный потребитель для записи объектов по мере их необходимости.</returns>
        public IDisposableConsumer<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSourceConsumer()
        {
            return this.windowsActiveDirectorySourceCache.Get();
        }

        /// <summary>
        /// The wrapper owns both the cached consumers and the source.
        /// </summary>
        public void Dispose()
        {
            // All cached consumers are disposed before the source, so they can finish writing
            // while the source is still open.
            this.levelsCache.Dispose();
            this.principalsCache.Dispose();
            this.principalMembershipCache.Dispose();
            this.transitPrincipalsCache.Dispose();
            this.principalsCanShareUsersCache.Dispose();
            this.principalsCanShareUsersAndAnonymousCache.Dispose();
            this.sharingDomainAllowListCache.Dispose();
            this.sharingDomainBlockListCache.Dispose();
            this.spoSiteCollectionCache.Dispose();
            this.usedProcessorsCache.Dispose();
            this.principalToSourceRelationCache.Dispose();
            this.windowsActiveDirectorySourceCache.Dispose();
            // The source is disposed last; moving it up would close it under consumers that may
            // still flush into it.
            this.source.Dispose();
        }
    }
}
