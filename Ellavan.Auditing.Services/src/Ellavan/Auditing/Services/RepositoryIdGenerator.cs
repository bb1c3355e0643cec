/*
 * Returns a fresh random GUID string on each call and ignores the map info; the method is virtual,
 * so a subclass can replace it.
 */
using System;

namespace Ellavan.Auditing.Services
{
    public class RepositoryIdGenerator
    {
        public virtual string CreateRepositoryIdentifier(RepositoryScopeMapInfo map) =>
            Guid.NewGuid().ToString();
    }
}
