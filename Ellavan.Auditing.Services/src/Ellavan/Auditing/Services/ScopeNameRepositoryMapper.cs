/*
 * Repository mapper that first looks up a scope as the base mapper does and, when that finds
 * nothing, falls back to matching on scope name alone, ignoring case.
 */
using System.Linq;

namespace Ellavan.Auditing.Services
{
    public class ScopeNameRepositoryMapper : DefaultRepositoryMapper
    {
        public ScopeNameRepositoryMapper(string mapConfigPath, RepositoryIdGenerator generator = null)
            : base(mapConfigPath, generator)
        {
        }

        protected override RepositoryScopeMap FindInMap(RepositoryScopeMapInfo rsmi)
        {
            RepositoryScopeMap repositoryScopeMap = base.FindInMap(rsmi);
            // When several entries share the name, LastOrDefault picks the one added last; the
            // result stays null when none matches.
            if (repositoryScopeMap == null)
                repositoryScopeMap = Map.RepositoryScopeMap.LastOrDefault(m => m.ScopeMapInfo.ScopeName.Equals(rsmi.ScopeName, System.StringComparison.OrdinalIgnoreCase));
            return repositoryScopeMap;
        }
    }
}
