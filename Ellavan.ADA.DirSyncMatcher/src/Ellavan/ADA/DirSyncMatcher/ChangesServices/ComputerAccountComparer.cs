/*
 * Decides whether a change was made by one of a given set of computer accounts, judging by the
 * account-name keys of a who-changed table. A key matches if it is in the list as is, or in lower
 * case, or if it ends with a listed name followed by "$".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.ADA.Common;
using Ellavan.Common.Services;

namespace Ellavan.ADA.DirSyncMatcher.ChangesServices
{
    public class ComputerAccountComparer : IChangeAccountsComparer
    {
        private readonly List<string> m_exchange2010Accounts;

        public ComputerAccountComparer(List<string> accounts)
        {
            m_exchange2010Accounts = accounts;
        }

        /// <summary>
        /// Returns true at the first matching key and false for an empty table. Keys are read as
        /// strings.
        /// </summary>
        public bool CompareConditions(Hashtable hastable)
        {
            string account;
            foreach(string loopVariable in hastable.Keys)
            {
                account = loopVariable;

                TraceHelper.TraceVerbose("Compare changes by accounts condition. Checking account '{0}'", account);
                // List.Contains compares case-sensitively, so the lowered key covers list entries
                // stored in lower case. Example: the key "EX01" matches the list entry "ex01".
                if (m_exchange2010Accounts.Contains(account) 
                    || m_exchange2010Accounts.Contains(account.ToLower()) 
                    || EndsWithOneOfRight(account))
                {
                    TraceHelper.TraceVerbose("Accounts condition match.");
                    return true;
                }
            }
            TraceHelper.TraceVerbose("Accounts condition doesn't match.");
            return false;
        }

        private bool EndsWithOneOfRight(string name)
        {
            string account;
            foreach (string loopVariable in m_exchange2010Accounts)
            {
                account = loopVariable;
                // Both the original and lowered list names are tried with the "$" suffix. Example:
                // the list entry "EX01" matches the keys "DOMAIN\EX01$" and "domain\ex01$".
                if (name.EndsWith(account + "$") || name.EndsWith(account.ToLower() + "$"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
