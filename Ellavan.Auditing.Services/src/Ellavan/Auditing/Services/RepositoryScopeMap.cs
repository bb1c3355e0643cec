/*
 * Pairs a map identifier string with scope info. The info starts as a new empty instance, so it is
 * non-null unless a caller sets it to null.
 */
namespace Ellavan.Auditing.Services
{
    public class RepositoryScopeMap
    {
        private string _mapIdentifier;
        private RepositoryScopeMapInfo _scopeMapInfo = new RepositoryScopeMapInfo();

        public RepositoryScopeMapInfo ScopeMapInfo
        {
            get => _scopeMapInfo;
            set => _scopeMapInfo = value;
        }

        public string MapIdentifier
        {
            get => _mapIdentifier;
            set => _mapIdentifier = value;
        }
    }
}
