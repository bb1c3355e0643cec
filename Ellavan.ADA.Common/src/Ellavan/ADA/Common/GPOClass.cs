using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Management;
using System.Net;
using System.Text.RegularExpressions;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Raises a group policy's version and refreshes policy on a domain controller after the audit settings
    /// were written to it (DomainControllerAuditStep, AuditLogonEventsStep), written from their callers.
    /// The version is the policy object's versionNumber (user part in the high 16 bits, computer part in the
    /// low 16 bits) and the Version line of the GPT.INI in its gPCFileSysPath; the refresh runs the
    /// controller's own policy command through WMI.
    /// </summary>
    public static class GPOClass
    {
        public static void IncrementGPVer(string domainName, string domainControllerName, string policyGuid, Configuration configuration, string reason)
        {
            Trace.TraceInformation("GPOClass.IncrementGPVer: {0} on {1} ({2}): {3}", policyGuid, domainControllerName, configuration, reason);
            string domainDn;
            using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + domainControllerName + "/RootDSE"))
            {
                domainDn = (string)rootDse.Properties["defaultNamingContext"].Value;
            }
            string guid = policyGuid.StartsWith("{") ? policyGuid : "{" + policyGuid + "}";
            using (DirectoryEntry policy = new DirectoryEntry("LDAP://" + domainControllerName + "/CN=" + guid + ",CN=Policies,CN=System," + domainDn))
            {
                int version = Convert.ToInt32(policy.Properties["versionNumber"].Value ?? 0);
                int newVersion = configuration == Configuration.Computer ? version + 1 : version + 0x10000;
                policy.Properties["versionNumber"].Value = newVersion;
                policy.CommitChanges();

                string gptIni = Path.Combine((string)policy.Properties["gPCFileSysPath"].Value, "GPT.INI");
                if (File.Exists(gptIni))
                {
                    string text = File.ReadAllText(gptIni);
                    File.WriteAllText(gptIni, Regex.Replace(text, @"(?im)^Version=\d+", "Version=" + newVersion));
                }
            }
        }

        /// <summary>Runs "gpupdate /force" on the controller; false with the reason in message when it cannot be started.</summary>
        public static bool GP_Update(string domainControllerName, ref string message, NetworkCredential credential)
        {
            return RunRemote(domainControllerName, "gpupdate /force", ref message, credential);
        }

        /// <summary>The Windows 2000 form of the refresh: "secedit /refreshpolicy machine_policy /enforce".</summary>
        public static bool GP2000_Update(string domainControllerName, ref string message, NetworkCredential credential)
        {
            return RunRemote(domainControllerName, "secedit /refreshpolicy machine_policy /enforce", ref message, credential);
        }

        private static bool RunRemote(string computer, string commandLine, ref string message, NetworkCredential credential)
        {
            try
            {
                ConnectionOptions options = new ConnectionOptions();
                if (credential != null)
                {
                    options.Username = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
                    options.SecurePassword = credential.SecurePassword;
                }
                ManagementScope scope = new ManagementScope(@"\\" + computer + @"\root\cimv2", options);
                using (ManagementClass process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
                {
                    object[] arguments = { commandLine, null, null, 0 };
                    uint result = Convert.ToUInt32(process.InvokeMethod("Create", arguments));
                    if (result != 0)
                    {
                        message = string.Format("{0} on {1} returned {2}", commandLine, computer, result);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Trace.TraceError("GPOClass: {0} on {1} failed. {2}", commandLine, computer, ex);
                return false;
            }
        }
    }
}
