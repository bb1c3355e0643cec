/*
 * Maps cloud principals to a shared State keyed only by LoginName, compared case-insensitively,
 * with every access under one lock.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor
{
    internal class CloudPrincipalMap : IPrincipalMap<Principal>
    {
        private readonly object _scSync = new object();
        private readonly Dictionary<string, State> _scMap = new Dictionary<string, State>(StringComparer.InvariantCultureIgnoreCase);

        public bool TryGetState(Principal principal, out State state)
        {
            lock (_scSync)
            {
                if (_scMap.ContainsKey(principal.LoginName))
                {
                    state = _scMap[principal.LoginName];
                    return true;
                }

                state = null;
                return false;
            }
        }

        /// <summary>
        /// Check and insert share one lock hold, which TryGetState re-enters, so two threads with
        /// the same login name get one State and Add never meets a duplicate. The add factory runs
        /// while the lock is held.
        /// </summary>
        public State GetOrAddState(Principal principal, Func<State> add, out bool added)
        {
            lock (_scSync)
            {
                State state;
                added = !TryGetState(principal, out state);
                if (added)
                {
                    state = add();
                    _scMap.Add(principal.LoginName, state);
                }

                return state;
            }
        }
    }
}
