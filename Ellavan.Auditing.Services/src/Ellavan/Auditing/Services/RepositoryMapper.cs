namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementation (DefaultRepositoryMapper): maps a
    /// scope to the identifier of its repository.
    /// </summary>
    public abstract class RepositoryMapper
    {
        public abstract string GetOrCreateRepositoryIdentifier(RepositoryScopeMapInfo repositoryScopeMap);

        public abstract bool ContainsRepositoryIdentifier(RepositoryScopeMapInfo repositoryScopeMap);

        public abstract void CreateOrUpdateRepositoryIdentifier(RepositoryScopeMapInfo repositoryScopeMap, string identifier);
    }
}
