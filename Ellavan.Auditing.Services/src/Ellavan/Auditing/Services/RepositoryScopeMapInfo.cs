/*
 * Identifies a scope by id and name. Equality requires an exact id match and a name match that
 * ignores case.
 */
using System;
using System.Xml.Serialization;
using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services
{
    public class RepositoryScopeMapInfo
    {
        private Guid _scopeId;
        private string _scopeName;

        
        public Guid ScopeId
        {
            get => _scopeId;
            set => _scopeId = value;
        }

        public string ScopeName
        {
            get => _scopeName;
            set => _scopeName = value;
        }

        public override bool Equals(object obj)
        {
            RepositoryScopeMapInfo repositoryScopeMapInfo = obj as RepositoryScopeMapInfo;

            return repositoryScopeMapInfo != null
                ? repositoryScopeMapInfo.ScopeId == ScopeId && repositoryScopeMapInfo.ScopeName.EqualsOrdinalIgnoreCase(ScopeName)
                : false;
        }

        /// <summary>
        /// Lower-cases the name so that names differing only in case hash alike, in line with
        /// Equals; a null name hashes as an empty string.
        /// </summary>
        public override int GetHashCode() => ScopeId.GetHashCode() ^ (ScopeName ?? string.Empty).ToLower().GetHashCode();
    }
}
