/*
 * Holds a list of scope maps that is created once and exposed by a getter only, so callers can add
 * to it but cannot replace it.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    public class RepositoryMap
    {
        private readonly List<RepositoryScopeMap> _repositoryScopeMap = new List<RepositoryScopeMap>();

        public List<RepositoryScopeMap> RepositoryScopeMap => _repositoryScopeMap;
    }
}
