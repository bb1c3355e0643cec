namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Stand-in for the resource strings QAR (trace and error texts), whose resource is not in the
    /// tree: nothing is decoded; each string is its key's name.
    /// </summary>
    public static class QAR
    {
        public const string D_ControlAccessRightsCollection_CannotBuildScopedRightsCollection = "D_ControlAccessRightsCollection_CannotBuildScopedRightsCollection";
        public const string D_DomainControllerProvider_TraceDomainControllersList = "D_DomainControllerProvider_TraceDomainControllersList";
        public const string D_DomainControllerUtils_CannotConnectToADTimeout = "D_DomainControllerUtils_CannotConnectToADTimeout";
        public const string D_DomainControllersProvider_CacheNotFound = "D_DomainControllersProvider_CacheNotFound";
        public const string D_DomainControllersProvider_CachedDomainFound = "D_DomainControllersProvider_CachedDomainFound";
        public const string D_DomainControllersProvider_CannotBeUsedFor = "D_DomainControllersProvider_CannotBeUsedFor";
        public const string D_DomainControllersProvider_ErrorWhileDiscovety = "D_DomainControllersProvider_ErrorWhileDiscovety";
        public const string D_DomainControllersProvider_GetDomainControllers = "D_DomainControllersProvider_GetDomainControllers";
        public const string D_DomainControllersProvider_ListOf = "D_DomainControllersProvider_ListOf";
        public const string D_DomainControllersProvider_TryGetCache = "D_DomainControllersProvider_TryGetCache";
        public const string D_IFDomainControllersProvider_NoDomainControllersFound = "D_IFDomainControllersProvider_NoDomainControllersFound";
        public const string D_TraceCacheDomainController = "D_TraceCacheDomainController";
    }
}
