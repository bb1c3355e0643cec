/*
 * Rewrites the caller of an admin audit log event, either from a user@domain value into NetBIOS
 * domain\sAMAccountName form through directory lookups, or into canonical name format.
 */
using Ellavan.ADA.Common.Resolvers;
using System;
using System.Diagnostics;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class AALEventCallerCorrector
    {
        /// <summary>
        /// Only a caller containing '@' is changed, and only if its sAMAccountName resolves. Any
        /// exception is traced and the caller keeps its earlier value.
        /// </summary>
        public static void CorrectCNs(AALResult._Event ev, ConnectionSingleton connectionSingleton)
        {
            try
            {
                int atSign = ev.Caller.IndexOf('@');
                if (atSign == -1)
                {
                    return;
                }
                // The text after '@' is taken as the domain for the connection and the NetBIOS
                // lookup.
                string domain = ev.Caller.Substring(atSign + 1);
                connectionSingleton.OpenConnection(domain);
                string sAMAccountName;
                if (sAMAccountNameResolver.Instance.TryQuerySAMAccountName(ev.Caller, out sAMAccountName))
                {
                    Configurations.NetBiosNameResolver.Instance.GetNetBIOSName(domain, out domain);
                    ev.Caller = string.Format(@"{0}\{1}", domain, sAMAccountName);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to correct cn {0}: {1}", ev.Caller, ex.ToString());
            }           
        }

        //Converts the caller to canonical name format if it is not in that format yet
        public static void CorrectUpns(string domainName, AALResult._Event ev)
        {
            if (AALResult._Event.CheckCanonicalFormat(ev.Caller))              
                return;
             
            string canonicalName;
            // If the lookup fails, the caller stays as it was.
            if (UPNtoCnResolver.Instance.TryQueryCanonicalName(domainName, ev.Caller, out canonicalName))
            {
                ev.Caller = canonicalName;
                return;
            }
        }        
    }
}
