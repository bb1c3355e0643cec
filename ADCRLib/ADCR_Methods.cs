// Part of ADCRLib, missing from the tree and written from its callers (090 ProviderWizardPage): checks of
// a domain's audit settings, done once per process, and the install folders of the product's programs.
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;

namespace ADCRLib
{
    public static class ADCR_Methods
    {
        /// <summary>Set once the domain's audit settings were checked in this process.</summary>
        public static bool AllreadyWasCheckedAudit;

        /// <summary>The names of the product's agents (093: the GP agent that may run a provider's task).</summary>
        public static class ApplicationName
        {
            public static readonly string EllaVanGPOAgent = "EllaVan GPO Agent";
        }
    }

    public static class AD_Audit_Functions
    {
        /// <summary>
        /// Reads the domain's audit policy (its auditingPolicy attribute) from Active Directory and
        /// traces whether auditing is set. Throws when the domain cannot be reached.
        /// </summary>
        public static void CheckAudit(string domainDN)
        {
            using (DirectoryEntry domain = new DirectoryEntry("LDAP://" + domainDN))
            {
                domain.RefreshCache(new[] { "auditingPolicy" });
                bool set = domain.Properties["auditingPolicy"].Value != null;
                Trace.TraceInformation("Audit policy of {0}: {1}", domainDN, set ? "set" : "not set");
            }
        }
    }

    public static partial class CommonSharedFunctions
    {
        /// <summary>The install folder of a product's program (registry InstallPath), ending with a separator; empty when not installed.</summary>
        public static string get_path(string productName)
        {
            string path = Convert.ToString(EllaVanLib.DB_Utils.GetRegistryDBSetting(string.Empty, productName, "InstallPath"));
            if (path.Length > 0 && !path.EndsWith("\\") && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                path += Path.DirectorySeparatorChar;
            return path;
        }
    }
}
