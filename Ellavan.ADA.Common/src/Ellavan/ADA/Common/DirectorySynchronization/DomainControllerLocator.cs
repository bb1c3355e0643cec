using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Security;
using Ellavan.ADA.Common.Configurations;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.Common.DirectorySynchronization
{
    /// <summary>
    /// Finds a domain controller of a domain that answers (DirSyncDcListManager): the first of the candidates
    /// whose RootDSE can be read, with the given account when one is given.
    /// </summary>
    public class DomainControllerLocator
    {
        /// <summary>The first listed controller that answers, or null.</summary>
        public string FindDomainControllerName(string domainName, List<string> candidates, string userName, SecureString password)
        {
            foreach (string candidate in candidates)
            {
                if (!string.IsNullOrEmpty(candidate) && Answers(candidate, userName, password))
                    return candidate;
            }
            return null;
        }

        /// <summary>The first listed controller that answers, or null.</summary>
        public string FindDomainController(string domainName, List<string> candidates, string userName, SecureString password)
        {
            return FindDomainControllerName(domainName, candidates, userName, password);
        }

        /// <summary>The first of the domain's writable controllers that answers, or null.</summary>
        public string FindDomainController(string domainName, string userName, SecureString password)
        {
            IReadOnlyCollection<string> controllers;
            try
            {
                controllers = new DomainControllersProviderCached(true, true).GetDomainControllers(domainName, null, true);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("DomainControllerLocator: the controllers of {0} could not be listed. {1}", domainName, ex.Message);
                return null;
            }
            return FindDomainControllerName(domainName, new List<string>(controllers), userName, password);
        }

        private static bool Answers(string server, string userName, SecureString password)
        {
            try
            {
                string plainPassword = password == null ? null : SecureStringServices.SecureStringToString(password);
                using (DirectoryEntry rootDse = string.IsNullOrEmpty(userName)
                    ? new DirectoryEntry("LDAP://" + server + "/RootDSE")
                    : new DirectoryEntry("LDAP://" + server + "/RootDSE", userName, plainPassword))
                {
                    return rootDse.Properties["defaultNamingContext"].Value != null;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("DomainControllerLocator: {0} does not answer. {1}", server, ex.Message);
                return false;
            }
        }
    }
}
