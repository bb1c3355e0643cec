/*
 * Pairs an alias string with a relative identifier and a kind, and parses the alias into a
 * SecurityIdentifier when it is given in full.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;

namespace Ellavan.Common.ActiveDirectory.Security
{
    public class SecurityIdentifierAlias
    {
        private readonly string _alias;
        private readonly long _rid;
        private readonly SecurityIdentifier _sid;
        private readonly SecurityIdentifierAliasType _type;

        /// <summary>
        /// The alias must parse as a SID string, or the SecurityIdentifier constructor throws; Rid
        /// is then read from the parsed Sid.
        /// </summary>
        public SecurityIdentifierAlias(string alias, SecurityIdentifierAliasType type)
        {
            _alias = alias;
            _sid = new SecurityIdentifier(alias);
            _rid = GetRid(Sid);
            _type = type;
        }

        /// <summary>
        /// Sid stays null here and Rid is stored exactly as passed.
        /// </summary>
        public SecurityIdentifierAlias(string alias, int rid, SecurityIdentifierAliasType type)
        {
            _alias = alias;
            _rid = rid;
            _type = type;
        }

        public string Alias { get { return _alias; } }

        public long Rid { get { return _rid; } }

        public SecurityIdentifier Sid { get { return _sid; } }

        public SecurityIdentifierAliasType Type { get { return _type; } }

        /// <summary>
        /// Takes the last dash-separated part of the SID text, so S-1-5-32-544 gives 544 and
        /// S-1-1-0 gives 0.
        /// </summary>
        private static long GetRid(SecurityIdentifier sid)
        {
            var parts = sid.Value.Split(new[] { '-' });
            var rid = Convert.ToInt64(parts.Last());

            return rid;
        }
    }
}
