/*
 * Links each directory principal to one State under two case-insensitive keys, a user-id key and a
 * sip-name key, each taken from the claim name, object id or logon name. Every read and write
 * takes the same lock. A lookup that matches on one key fills in the other, so both keys lead to
 * the same State.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor
{
    internal class AzurePrincipalMap : IPrincipalMap<PrincipalInfo>
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, State> _mapUserIds = new Dictionary<string, State>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, State> _mapSipNames = new Dictionary<string, State>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The add factory runs while the lock is held, once per principal not yet mapped. The
        /// nested locks in TryGetState and SetState re-enter the same monitor.
        /// </summary>
        public State GetOrAddState(PrincipalInfo principal, Func<State> add, out bool added)
        {
            lock (_sync)
            {
                State state;
                added = !TryGetState(principal, out state);
                if (added)
                {
                    state = add();
                    SetState(principal, state);
                }

                return state;
            }
        }

        public bool TryGetState(PrincipalInfo principal, out State state)
        {
            state = null;
            var userIdKey = GetUserIdKey(principal);
            var sipNameKey = GetSipNameKey(principal);

            lock (_sync)
            {
                // With no user-id key (no usable group claim part and a null object id), only the
                // sip-name map can match. The sip-name key must be non-null, since Dictionary
                // rejects null keys.
                if (userIdKey == null)
                {
                    if (_mapSipNames.ContainsKey(sipNameKey))
                    {
                        state = _mapSipNames[sipNameKey];
                    }
                }
                else
                {
                    if (_mapUserIds.ContainsKey(userIdKey))
                    {
                        state = _mapUserIds[userIdKey];

                        // Backfill: a hit by user id also records the sip-name key, so a later
                        // lookup that has only that key finds the same State.
                        if (!_mapSipNames.ContainsKey(sipNameKey))
                        {
                            _mapSipNames.Add(sipNameKey, state);
                        }
                    }
                    else
                    {
                        if (_mapSipNames.ContainsKey(sipNameKey))
                        {
                            state = _mapSipNames[sipNameKey];

                            // Reverse backfill: matched by sip name, so the user id is linked to
                            // that State too.
                            _mapUserIds.Add(userIdKey, state);
                        }
                    }
                }
            }

            return state != null;
        }

        private void SetState(PrincipalInfo principal, State state)
        {
            var userIdKey = GetUserIdKey(principal);

            var sipNameKey = GetSipNameKey(principal);

            lock (_sync)
            {
                // Reached only after TryGetState failed under the same lock hold, so neither key
                // is present and Add meets no duplicate.
                if (userIdKey != null)
                {
                    _mapUserIds.Add(userIdKey, state);
                }

                _mapSipNames.Add(sipNameKey, state);
            }
        }

        private string GetUserIdKey(PrincipalInfo principal)
        {
            // Group claims whose claim name has three or more '|'-separated parts use the third
            // part, e.g. "a|b|c" gives "c". Anything else, including IsGroupClaim not being true,
            // falls back to AadObjectId, which may be null.
            if (principal.IsGroupClaim == true)
            {
                if (!string.IsNullOrEmpty(principal.ClaimEncodedName))
                {
                    var parts = principal.ClaimEncodedName.Split('|');
                    if (parts.Length > 2)
                    {
                        return parts[2];
                    }
                }
            }

            return principal.AadObjectId;
        }

        private string GetSipNameKey(PrincipalInfo principal)
        {
            // A claim name wins whatever the principal type: its third part if there is one, else
            // LogonName. Without a claim name, group claims and non-users key on AadObjectId and
            // users on LogonName.
            if (!string.IsNullOrEmpty(principal.ClaimEncodedName))
            {
                var parts = principal.ClaimEncodedName.Split('|');
                if (parts.Length > 2)
                {
                    return parts[2];
                }
                return principal.LogonName;
            }

            if (principal.IsGroupClaim == true)
            {
                return principal.AadObjectId;
            }

            if (principal.IdentityPrincipalType == IdentityPrincipalType.User)
            {
                return principal.LogonName;
            }

            return principal.AadObjectId;
        }
    }
}
