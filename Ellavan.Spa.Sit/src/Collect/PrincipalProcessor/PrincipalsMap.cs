using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    /// <summary>
    /// Class represents bidirectional map of sharepoint principals.
    /// Each principal may have additional information about resolve/process states.
    /// Provides methods for retrieving, adding and updating data.
    /// </summary>
    /// <remarks>
    /// It is not thread safe class.
    /// </remarks>
    internal class PrincipalsMap
    {
        /// <summary>
        /// Logon names and distinguished names match regardless of case, so two spellings that
        /// differ only in case reach the same entry.
        /// </summary>
        private static readonly IEqualityComparer<string> _stringIngoreCaseCmptr = StringComparer.InvariantCultureIgnoreCase;
        /// <summary>
        /// Byte arrays compare by reference by default; this comparer makes two separately read
        /// copies of one sid find the same entry.
        /// </summary>
        private static readonly IEqualityComparer<byte[]> _byteArrCmptr = new ByteArrayEqualityComparer();
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The three maps and the list hold the same mapping objects, so a state reached through
        /// any key is the same instance.
        /// </summary>
        private readonly Dictionary<string, PrincipalInfoMapping> _lgMap = new Dictionary<string, PrincipalInfoMapping>(_stringIngoreCaseCmptr);
        private readonly Dictionary<string, PrincipalInfoMapping> _dnMap = new Dictionary<string, PrincipalInfoMapping>(_stringIngoreCaseCmptr);
        private readonly Dictionary<byte[], PrincipalInfoMapping> _sidMap = new Dictionary<byte[], PrincipalInfoMapping>(_byteArrCmptr);
        /// <summary>
        /// Holds each mapping once in insertion order, so enumeration yields every principal once
        /// even when it is reachable by several keys.
        /// </summary>
        private readonly List<PrincipalInfoMapping> _allItems = new List<PrincipalInfoMapping>();

        /// <summary>
        /// Try to retrieve state for specified <see cref="PrincipalInfo"/>.
        /// <paramref name="principal"/> must be not null.
        /// If <see cref="PrincipalInfo.BinarySid"/> is available and present in the map it will be used.
        /// Otherwise search is based on account:
        /// 1) if <see cref="PrincipalInfo.DistinguishedName"/> is not null or empty and present in the map <see cref="PrincipalInfo.DistinguishedName"/> will be used
        /// 2) otherwise if <see cref="PrincipalInfo.LogonName"/> is not null or empty <see cref="PrincipalInfo.LogonName"/> will be used
        /// All searches are case-insensitive.
        /// <seealso cref="StringComparer.InvariantCultureIgnoreCase">StringComparer.InvariantCultureIgnoreCase</seealso>
        /// Searches are performed in order sid -> dn -> logonname until the first match.
        /// </summary>
        /// <param name="principal">Principal to search state for.</param>
        /// <param name="state">
        /// Output variable for found state.
        /// <see langword="null"/> if nothing found.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if state was found.
        /// Otherwise returns <see langword="false"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">Throws if <paramref name="principal"/> is <see langword="null"/>.</exception>
        public bool TryGetState(PrincipalInfo principal, out State state)
        {
            if (principal == null)
            {
                throw new ArgumentNullException("member");
            }
            state = null;
            // Sid is checked first; the dn and logon maps are consulted only when the sid is
            // absent or not yet mapped.
            if (IsSidAvailable(principal) && _sidMap.ContainsKey(principal.BinarySid))
            {
                state = _sidMap[principal.BinarySid].State;
            }
            else
            {
                if (IsDnAvailable(principal) && _dnMap.ContainsKey(principal.DistinguishedName))
                {
                    state = _dnMap[principal.DistinguishedName].State;
                }
                else if (IsLogonAvailable(principal) && _lgMap.ContainsKey(principal.LogonName))
                {
                    state = _lgMap[principal.LogonName].State;
                }
            }

            _log.Debug("Trying get state. Request: " +
                ToString(principal) +
                ", Response: " +
                StateToString(state));
            // A found entry always has a non-null state, since AddPrincipal rejects a null state,
            // so this reports whether any key matched.
            return state != null;
        }

        /// <summary>
        /// Adds <paramref name="principal"/> and corresponding <paramref name="state"/> to the map.
        /// </summary>
        /// <param name="principal">Principal to add in map.</param>
        /// <param name="state">State that will correspond to principal.</param>
        /// <exception cref="ArgumentNullException">
        /// Throws if <paramref name="principal"/> or <paramref name="state"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">Throws if a principal with the same logon name, distinguished name or sid is already in the map.</exception>
        public void AddPrincipal(PrincipalInfo principal, State state)
        {
            if (principal == null)
            {
                throw new ArgumentNullException("principal");
            }
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            PrincipalInfoMapping m = new PrincipalInfoMapping();
            m.SetPrincipal(principal);
            m.SetState(state);
            // The list is added to before the maps, so if a duplicate key makes a later Add throw,
            // the mapping stays in the list and any maps already filled.
            _allItems.Add(m);
            if (IsLogonAvailable(principal))
            {
                // Dictionary.Add throws ArgumentException on a key already present, which is how
                // duplicate logon names, dns or sids are rejected.
                _lgMap.Add(principal.LogonName, m);
            }
            if (IsDnAvailable(principal))
            {
                _dnMap.Add(principal.DistinguishedName, m);
            }
            if (IsSidAvailable(principal))
            {
                _sidMap.Add(principal.BinarySid, m);
            }
            _log.Debug("Adding principal. Request: " +
                ToString(principal) +
                ", Response: " +
                StateToString(state));
        }

        /// <summary>
        /// Method adds or updates <paramref name="principal"/>.
        /// All principal fields values will be updated excluding account related.
        /// The <see cref="PrincipalInfo.LogonName"/> and <see cref="PrincipalInfo.DistinguishedName"/> will be updated if _only_ they _exist_ in <paramref name="principal"/>.
        /// If method needs to update or add map it uses new values from <paramref name="principal"/> except account properties.
        /// </summary>
        /// <param name="principal">Principal to update.</param>
        /// <param name="state">
        /// If principal was updated output variable <paramref name="state"/> will return state will updated principal.
        /// If <paramref name="principal"/> wasn't updated,still will return state of updated principal
        /// or <see langword="null"/> if principal was not found.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if principal was updated.
        /// Otherwise returns <see langword="false"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">Throws if <paramref name="principal"/> is <see langword="null"/>.</exception>
        public bool TryUpdatePrincipal(PrincipalInfo principal, out State state)
        {
            if (principal == null)
            {
                throw new ArgumentNullException("principal");
            }
            state = null;
            bool isLgChanged = false;
            bool isDnChanged = false;
            bool isSidChanged = false;
            PrincipalInfoMapping foundMapping = null;
            // The first key that matches supplies the mapping; keys that match later are pointed
            // at that same mapping, so earlier and later lookups share one state.
            if (IsSidAvailable(principal))
            {
                bool isSid = _sidMap.ContainsKey(principal.BinarySid);
                // These flags mean "key already present", not "changed"; keys not present are
                // added at the end only when some key matched.
                isSidChanged |= isSid;
                if (isSid)
                {
                    foundMapping = _sidMap[principal.BinarySid];
                    _log.Debug("Updating principal in sid map. Old: " +
                        ToString(foundMapping.Principal) +
                        ", Updated: " +
                        ToString(principal) +
                        ", State: " +
                        StateToString(foundMapping.State));
                    // The stored principal takes the incoming one, keeping a known logon name and
                    // distinguished name it lacks; the state object is kept.
                    foundMapping.SetPrincipal(principal);
                    state = foundMapping.State;
                }
            }

            if (IsDnAvailable(principal))
            {
                bool isDn = _dnMap.ContainsKey(principal.DistinguishedName);
                isDnChanged |= isDn;
                if (isDn)
                {
                    if (foundMapping != null)
                    {
                        // The replaced mapping is fetched only for logging, so the lookup is
                        // skipped when debug output is off.
                        if (_log.IsDebugEnabled)
                        {
                            PrincipalInfoMapping pm = _dnMap[principal.DistinguishedName];
                            _log.Debug("Updating principal in dn map. Old: " +
                                ToString(pm.Principal) +
                                ", Updated: " +
                                ToString(principal) +
                                ", State: " +
                                StateToString(pm.State));
                        }
                        // Repoints this dn to the mapping found by sid; a different mapping it
                        // used to point to stays in the list and in any other maps.
                        _dnMap[principal.DistinguishedName] = foundMapping;
                    }
                    else
                    {
                        foundMapping = _dnMap[principal.DistinguishedName];
                        _log.Debug("Updating principal in dn map. Old: " +
                            ToString(foundMapping.Principal) +
                            ", Updated: " +
                            ToString(principal) +
                            ", State: " +
                            StateToString(foundMapping.State));
                        foundMapping.SetPrincipal(principal);
                        state = foundMapping.State;
                    }
                }
            }

            if (IsLogonAvailable(principal))
            {
                bool isLg = _lgMap.ContainsKey(principal.LogonName);
                isLgChanged |= isLg;
                if (isLg)
                {
                    if (foundMapping != null)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            PrincipalInfoMapping pm = _lgMap[principal.LogonName];
                            _log.Debug("Updating principal in lg map. Old: " +
                                ToString(pm.Principal) +
                                ", Updated: " +
                                ToString(principal) +
                                ", State: " +
                                StateToString(pm.State));
                        }
                        _lgMap[principal.LogonName] = foundMapping;
                    }
                    else
                    {
                        foundMapping = _lgMap[principal.LogonName];
                        _log.Debug("Updating principal in lg map. Old: " +
                            ToString(foundMapping.Principal) +
                            ", Updated: " +
                            ToString(principal) +
                            ", State: " +
                            StateToString(foundMapping.State));
                        foundMapping.SetPrincipal(principal);
                        state = foundMapping.State;
                    }
                }
            }

            // not found in cache
            if (state == null)
            {
                return false;
            }

            // Keys the incoming principal carries but the map lacks are added so later lookups by
            // them find the same mapping.
            if (IsLogonAvailable(principal) && !isLgChanged)
            {
                _lgMap.Add(principal.LogonName, foundMapping);
            }

            if (IsDnAvailable(principal) && !isDnChanged)
            {
                _dnMap.Add(principal.DistinguishedName, foundMapping);
            }

            if (IsSidAvailable(principal) && !isSidChanged)
            {
                _sidMap.Add(principal.BinarySid, foundMapping);
            }

            return true;
        }

        /// <summary>
        /// Logs each entry at debug when enabled and logFilter allows, otherwise at info when
        /// logInfoFilter allows, and yields it when filter allows; the three filters are
        /// independent.
        /// </summary>
        public IEnumerable<KeyValuePair<PrincipalInfo, State>> GetPrincipals(Func<State,bool> logFilter, Func<State,bool> logInfoFilter, Func<State,bool> filter)
        {
            // Enumeration is lazy, so adding a principal while the result is being iterated makes
            // the list throw InvalidOperationException.
            foreach (var value in _allItems)
            {
                if(_log.IsDebugEnabled && logFilter(value.State))
                {
                    _log.Debug("Retrieving. Request :" +
                        ToString(value.Principal) +
                        ", Response: " +
                        StateToString(value.State));
                }
                else if(logInfoFilter(value.State))
                {
                    _log.Info("Retrieving. Request :" +
                        ToString(value.Principal) +
                        ", Response: " +
                        StateToString(value.State));
                }
                if(filter(value.State))
                {
                    yield return new KeyValuePair<PrincipalInfo, State>(value.Principal, value.State);
                }
            }
        }

        private static bool IsLogonAvailable(PrincipalInfo principal)
        {
            return !String.IsNullOrEmpty(principal.LogonName);
        }

        private static bool IsDnAvailable(PrincipalInfo principal)
        {
            return !String.IsNullOrEmpty(principal.DistinguishedName);
        }

        private static bool IsSidAvailable(PrincipalInfo principal)
        {
            // An empty sid array still counts as available and is used as a key, unlike empty
            // strings for names.
            return principal.BinarySid != null;
        }

        private static string StateToString(State value)
        {
            if (value == null)
            {
                return "null";
            }
            return String.Format("State: {0}, {1}, {2}",
                value.Id,
                value.ResolveState,
                value.ProcessState);
        }

        private static string ToString(PrincipalInfo principal)
        {
            return MembershipHelper.ToString(principal);
        }

        private sealed class ByteArrayEqualityComparer : EqualityComparer<byte[]>
        {
            public override bool Equals(byte[] x, byte[] y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                if (x.Length != y.Length)
                {
                    return false;
                }
                for (int i = 0; i < x.Length; i++)
                {
                    if (x[i] != y[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public override int GetHashCode(byte[] obj)
            {
                int hc = 0;
                if (obj != null)
                {
                    // Example: bytes {1, 2} give (0*31+1)*31+2 = 33; overflow wraps silently in
                    // the default unchecked context.
                    for (int i = 0; i < obj.Length; ++i)
                        hc = (hc * 31) + obj[i];
                }
                return hc;
            }
        }


        private sealed class PrincipalInfoMapping
        {
            private PrincipalInfo _info;
            private State _state;

            public PrincipalInfo Principal => _info;

            public void SetPrincipal(PrincipalInfo principalInfo)
            {
                // An update keeps the known logon name and distinguished name when it lacks them.
                if (_info != null && (!IsLogonAvailable(principalInfo) || !IsDnAvailable(principalInfo)))
                {
                    principalInfo = new PrincipalInfo
                    {
                        LogonName = IsLogonAvailable(principalInfo) ? principalInfo.LogonName : _info.LogonName,
                        DistinguishedName = IsDnAvailable(principalInfo) ? principalInfo.DistinguishedName : _info.DistinguishedName,
                        BinarySid = principalInfo.BinarySid,
                        IsGroup = principalInfo.IsGroup,
                        IsGroupSecurityEnabled = principalInfo.IsGroupSecurityEnabled
                    };
                }
                _info = principalInfo;
            }

            public State State => _state;

            public void SetState(State state)
            {
                _state = state;
            }
        }
    }
}
