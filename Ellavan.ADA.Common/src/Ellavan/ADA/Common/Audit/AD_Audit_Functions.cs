/*
 * Checks whether success auditing for the Everyone group is set on the domain, configuration and,
 * optionally, schema naming contexts of Active Directory, and reads or writes the audit part of
 * the domain and configuration security descriptors. VerifyAuditLevelSettings drives the check. It
 * reads a provider registry flag and a schema setting, then calls NewChechAudit. NewChechAudit
 * fetches each context's security descriptor as SDDL through the shared connection factory and
 * tests it with IsAuditEnabled. The returned three-flag array is then turned into a message naming
 * the containers that failed. The Get/Set SACL methods work apart from this on an LdapConnection,
 * taking naming context names from RootDSE and, for writes, binding a DirectoryEntry with the same
 * credential.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Security.AccessControl;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.ADA.Common.EllavanLists;
using System.Management;
using System.Diagnostics;
using System.Net;
using Microsoft.Win32;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Properties;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using LdapConnection = System.DirectoryServices.Protocols.LdapConnection;
using LdapDirectoryIdentifier = System.DirectoryServices.Protocols.LdapDirectoryIdentifier;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// All members are static and the class declares no fields, so nothing is shared between calls
    /// except what the called helpers and singletons keep.
    /// </summary>
    public class AD_Audit_Functions
    {
        /// <summary>
        /// Returns user-facing problem text, empty when there is nothing to report. With the DCE
        /// setting on, neither the exception text nor the container list is used, so the result is
        /// only whatever error text IsAuditEnabled left behind through NewChechAudit.
        /// </summary>
        public static string VerifyAuditLevelSettings(string domainName)
        {
            string result_error_text = string.Empty;
            bool schema_exists = false;
            string ex_message = string.Empty;
            bool Ex_met = false;

            ex_message = string.Empty;

            // True only when the provider registry value equals PARAM_YES. Any other value,
            // including a missing one, keeps the normal error reporting below.
            bool use_DCE = (Shared_Methods.GetProviderRegistryValue(FileFolderOperations.GetProviderProductCode(), Constants.PROVIDER_SETTINGS_AD_NAME, Constants.PROVIDER_SETTINGS_USE_DCE_PARAMETER) == Constants.PARAM_YES);

            // Decides whether the schema context is read at all, whether its flag is traced, and
            // whether it can appear in the failed-container list.
            schema_exists = Check_Registry_for_schema_auditing();
            // Layout is domain, configuration, schema; the all-false start is what the caller sees
            // only if the call below is skipped by an exception.
            bool[] res = new bool[3]{false, false, false};

            try
            {
                System.Diagnostics.Trace.TraceInformation("\r\n************** CHECK AUDIT SETTINGS *************\r\n");
                // SDDL read failures inside NewChechAudit are rethrown with a generic message and
                // land in the catch below; audit evaluation errors come back through
                // result_error_text instead.
                res = NewChechAudit(domainName, ref result_error_text, schema_exists, true);

                System.Diagnostics.Trace.TraceInformation(res[0] ? "Domain NC has been checked": "Can't check domain NC");
                System.Diagnostics.Trace.TraceInformation(res[1] ? "Configuration NC has been checked" : "Can't check Configuration NC");
                if (schema_exists)
                    System.Diagnostics.Trace.TraceInformation((res[2]) ? "Schema NC has been checked" : "Can't check Schema NC");
            }
            catch (Exception ex)
            {
                Ex_met = true;
                // Pairs the domain name with the caught message in the resource text that becomes
                // the whole result when DCE is off.
                ex_message = GetFormatedAuditingErrorTextFromResources(domainName, ex.Message);
                System.Diagnostics.Trace.TraceError("AD_Audit_Functions::VerifyAuditLevelSettings::exc.: " + ex_message);
                Trace.TraceError(ex.ToString());
            }

            if (!use_DCE)
            {
                if (Ex_met)
                {
                    result_error_text = ex_message;
                }
                else
                {
                    // For example res = {true, false, false} with schema checked gives
                    // "Configuration container and Schema container", which is then wrapped in
                    // STR_AUDIT_DISABLED.
                    string containers_err_text = GetAuditingContaintersErrorText(res, schema_exists);

                    if (!String.IsNullOrEmpty(containers_err_text))
                    {
                        result_error_text = !String.IsNullOrEmpty(containers_err_text) ? string.Format(Properties.Resources.STR_AUDIT_DISABLED, containers_err_text) : containers_err_text;
                    }
                }
            }

            return result_error_text;
        }

        /// <summary>
        /// Passes the domain name first and the exception message second as format arguments to the
        /// AuditCheckErrorMessage resource.
        /// </summary>
        public static string GetFormatedAuditingErrorTextFromResources(string strDomainName, string ex_Message)
        {
            return string.Format(Properties.Resources.AuditCheckErrorMessage, strDomainName, ex_Message);
        }

        /// <summary>
        /// Expects at least three entries in the order domain, configuration, schema. Index 2 is
        /// read only when bAuditSchema is true, and an all-passing array yields an empty string.
        /// </summary>
        public static string GetAuditingContaintersErrorText(bool[] audit_res, bool bAuditSchema)
        {
            string result = string.Empty;

            if (!audit_res[0])
            {
                result += "Domain container";
            }

            if (!audit_res[1])
            {
                if (!string.IsNullOrEmpty(result)) result += ", ";
                result += "Configuration container";
            }

            if (bAuditSchema && !audit_res[2])
            {
                if (!string.IsNullOrEmpty(result)) result += ", ";
                result += "Schema container";
            }

            // Only the last comma is turned into " and". For example "Domain container,
            // Configuration container, Schema container" becomes "Domain container, Configuration
            // container and Schema container"; a single name has no comma and stays as is.
            if (result.LastIndexOf(",") != -1)
            {
                result = result.Substring(0, result.LastIndexOf(",")) + " and" + result.Substring(result.LastIndexOf(",") + 1);
            }

            return result;
        }

        /// <summary>
        /// Returns true when the Everyone ACEs that pass the filters together grant every bit of
        /// the required audit mask. error_text is cleared on each call and set only when parsing or
        /// enumeration throws, in which case the result is false. An empty or null descriptor
        /// returns false with no error.
        /// </summary>
        public static bool IsAuditEnabled(string SecurityDescriptor, string ObjectPath, ref string error_text, bool bMustInherit)
        {
            bool retValue = false;

            error_text = string.Empty;

            RawSecurityDescriptor pSD = null;

            int curr_audit_mask = 0;
            
            if (!String.IsNullOrEmpty(SecurityDescriptor))
            {
                try
                {
                    string tmp_sddl = SecurityDescriptor.Replace('=', ':');
                    SecurityDescriptor = tmp_sddl;
                    SecurityDescriptor = SecurityDescriptor.Replace('*', ';');
                    // A malformed string throws here and is caught below, giving false plus the
                    // default-audit read error.
                    pSD = new RawSecurityDescriptor(SecurityDescriptor);

                    //DACL - Discretionary Access Control list. This list determines whether a user may access a file or directory.This list provides information about specific access that a user or group can perform on the file OR directory. Its an array of ACEs (Access control list)
                    //SACL - System Access control list. This list indicates what accesses casue events to be logged in the security EventLog. Its an array of Attributes (ACE Values)
                    //This SACL is a subset of ahave the same properties as ACEs'.
                    //Each SACE specifies a type of access attempt (such as creating a file, reading file properties, writing to a registry entry, deleting a subkey, and so on), a set of permissions, and the users and/or groups whose accesses should be audited.
                    //SACL value for an Object will contain security access settings related to auditing.
                    //The lists contain Access Control Entries (ACEs) that you use to indicate what kind of an access attempt by a particular user or group to a specified object will cause an audit message.
                    AceEnumerator aceEnum = pSD.SystemAcl.GetEnumerator();
            
                    // A descriptor with no SACL has a null SystemAcl, so this throws and is
                    // reported through the catch as a read error rather than as auditing being
                    // off.
                    while (aceEnum.MoveNext())
                    {
                        // Any ACE that is not a KnownAce fails this cast, which also ends the
                        // whole check in the catch.
                        KnownAce currentAce = (KnownAce)aceEnum.Current;
                        // Only system-audit ACEs that log successful access count; failure-only
                        // audit entries are ignored.
                        if (
                                ((currentAce.AceType & AceType.SystemAudit) == AceType.SystemAudit) &&
                                ((currentAce.AceFlags & AceFlags.SuccessfulAccess) == AceFlags.SuccessfulAccess) &&
                                ((currentAce.AuditFlags & System.Security.AccessControl.AuditFlags.Success) == System.Security.AccessControl.AuditFlags.Success)
                            )
                        {
                            
                            // When inheritance is required, an ACE must be exactly
                            // ContainerInherit with no propagation flags. Adding ObjectInherit or
                            // InheritOnly, for instance, makes it skip.
                            if (bMustInherit &&
                                !(
                                    (currentAce.InheritanceFlags == InheritanceFlags.ContainerInherit) &&
                                    (currentAce.PropagationFlags == PropagationFlags.None)
                                )
                                )
                            {
                                continue;
                            }
                            

                            // Only ACEs for the Everyone (World) SID add to the mask; audit
                            // entries for other accounts do not help the result.
                            if (Equals(currentAce.SecurityIdentifier, new SecurityIdentifier(WellKnownSidType.WorldSid, null)))
                            {
                                // Masks are OR-ed, so the required rights may be spread over
                                // several qualifying ACEs.
                                curr_audit_mask |= currentAce.AccessMask;
                            }
                        }
                    }

                    // Every bit of the constant must be present. Extra bits are allowed, and a
                    // missing bit gives false.
                    if ((curr_audit_mask & 852067) == 852067)
                        retValue = true;
                }
                catch (Exception ex)
                {
                    // Only a fixed resource text reaches the caller; the object path and exception
                    // message go to the trace.
                    error_text = Properties.Resources.STR_ERROR_READ_DEFAULT_AUDIT;
                    System.Diagnostics.Trace.TraceInformation("AD_Audit_Functions.IsAuditEnabled.: " + ObjectPath + " error: " + ex.Message);
                }
            }
            return retValue;
        }
        
        /// <summary>
        /// Checking of schema audit on container (on snapshot side)
        /// </summary>
        public static bool Check_Registry_for_schema_auditing()
        {
            string val = null;
            string pname = Constants.IGNORE_SCHEMA_SETTING_NAME;
            bool schema_granted = false;
            try
            {
                // Only the full ADCR version reads the database setting. Any other version, a
                // missing value, a value other than PARAM_YES, or a database exception leaves the
                // result false.
                if (ADSnaps_Shared_functions.IsFullVersion_ADCR())
                {
                    // The same constant is passed as both the setting name and the last argument.
                    object tmp = DB_Utils.GetRegistryDBSetting(string.Empty, pname, Constants.IGNORE_SCHEMA_SETTING_NAME);

                    if (tmp != null)
                        val = tmp.ToString();

                    if (val != null)
                        schema_granted = (val.CompareTo(Constants.PARAM_YES) == 0) ? true : false;
                }    
            }
            catch
            {
                Trace.TraceInformation("AD_Audit_Functions:Check_Registry_for_Schema_auditing: Database search exception.");      
            }          

            return schema_granted;
        }

        /// <summary>
        /// New processsing of audit checking
        /// </summary>
        /// <param name="domainname">full dns domain name</param>
        public static bool[] NewChechAudit(string domainname, ref string error_text, bool see_schema_audit, bool UseHighTraceLevel)
        {
            string netbiosname = string.Empty;
            string controllername = string.Empty;
            SecurityMasks sMask;

            string forest_name = null;
            
            string domain_sddl = null, conf_sddl = null, schm_sddl = null;

            bool domain_audit = false, conf_audit = false, schm_audit = false;

            string controllers_ex_msg = "Can't read some active directory information";

            netbiosname = string.Empty;
            controllername = string.Empty;

            string Domain_DN = string.Empty;
            string Configuration_DN = string.Empty;
            string Schema_DN = string.Empty;

            // Fills netbiosname and controllername by reference; both feed the SDDL readers below.
            AD_Utils.GetDomainParameters(domainname, ref netbiosname, ref controllername);

            // Root domain name of the forest, used for the configuration and schema contexts while
            // the domain context uses the controller name.
            forest_name = ADChangeSecure.GetRootDomainDNameFromProperty(domainname);

            sMask = SecurityMasks.None;
            // Restricts the entries to reading the SACL, the part IsAuditEnabled inspects.
            sMask = SecurityMasks.Sacl;

            try
            {
                // The controller name goes in as the object part of the LDAP path and the netbios
                // name as the server part.
                domain_sddl = GetDomainSDDL(controllername, out Domain_DN, netbiosname, sMask);

                if (UseHighTraceLevel)
                {
                    System.Diagnostics.Trace.TraceInformation("~~~~~~~~~~~~~~~~~~~~");
                    System.Diagnostics.Trace.TraceInformation("Audit domain SDDL: " + domain_sddl);
                    System.Diagnostics.Trace.TraceInformation("~~~~~~~~~~~~~~~~~~~~");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("AD_Audit_Functions.NewChechAudit.error(get domain SDDL): " + ex.ToString());
                throw new Exception(controllers_ex_msg, ex.InnerException);
            }

            try
            {
                conf_sddl = GetConfigurationSDDL(forest_name, out Configuration_DN, netbiosname, sMask);

                if (UseHighTraceLevel)
                {
                    System.Diagnostics.Trace.TraceInformation("~~~~~~~~~~~~~~~~~~~~");
                    System.Diagnostics.Trace.TraceInformation("Audit configuration SDDL: " + conf_sddl);
                    System.Diagnostics.Trace.TraceInformation("~~~~~~~~~~~~~~~~~~~~");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("AD_Audit_Functions.NewChechAudit.error(get configuration SDDL): " + ex.ToString());
                throw new Exception(controllers_ex_msg, ex.InnerException);
            }


            if (see_schema_audit)
            {
                try
                {
                    schm_sddl = GetSchemaSDDL(forest_name, out Schema_DN, netbiosname, sMask);

                    if (UseHighTraceLevel)
                    {
                        System.Diagnostics.Trace.TraceInformation("~~~~~~~~~~~~~~~~~~~~");
                        System.Diagnostics.Trace.TraceInformation("Audit schema SDDL: " + schm_sddl);
                        System.Diagnostics.Trace.TraceInformation("~~~~~~~~~~~~~~~~~~~~");
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("AD_Audit_Functions.NewChechAudit.error(get schema SDDL): " + ex.ToString());
                    throw new Exception(controllers_ex_msg, ex.InnerException);
                }
            }

            // All three calls share error_text and each clears it first, so only the last call's
            // error survives.
            try
            {
                domain_audit = IsAuditEnabled(domain_sddl, domainname, ref error_text, true);
                conf_audit = IsAuditEnabled(conf_sddl, forest_name, ref error_text, true);
                if (see_schema_audit)
                    schm_audit = IsAuditEnabled(schm_sddl, forest_name, ref error_text, true);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }

            return new bool[] { domain_audit, conf_audit, schm_audit };
        }


        /// <summary>
        /// Get Configuration container SDDL string
        /// </summary>
        public static string GetConfigurationSDDL(string DN_Name, out string Configuration_DN, string DNS_name, SecurityMasks sMask)
        {
            DirectoryEntry entry;
            string partition_sharename;
            // Reads the configuration partition's security descriptor, returning SDDL and, through
            // Configuration_DN, the AUDIT_CONFIG_ROOT_AD_CLASS property value or DN_Name when
            // absent.
            SecurityMasks maskSecurity = sMask;

            // Turns a DC= distinguished name into the dotted name GetForest looks up.
            string name = ConvertDN2CN(DN_Name, false);

            Forest DLLforest = Singleton<DomainConfiguration>.Instance.GetForest(name);
            partition_sharename = string.Empty;
            if (DLLforest.Schema.Name.StartsWith("LDAP://", StringComparison.CurrentCultureIgnoreCase))
            {
                partition_sharename = DLLforest.Schema.Name.Remove(0, 10);
            }
            else
            {
                partition_sharename = "CN=Configuration," + DN_Name;
            }

            entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(@"LDAP://" + DNS_name + "/" + partition_sharename);
            // Set before the properties and security are read, so the directory returns only the
            // parts this mask requests.
            entry.Options.SecurityMasks = maskSecurity;
            if (entry.Properties.Contains(Constants.AUDIT_CONFIG_ROOT_AD_CLASS))
                Configuration_DN = entry.Properties[Constants.AUDIT_CONFIG_ROOT_AD_CLASS].Value.ToString();
            else Configuration_DN = DN_Name;

            // Asks for all sections, but only those loaded under the mask set above have content.
            return entry.ObjectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
        }

        /// <summary>
        /// Same pattern as the configuration reader, but the object path is DN_Name used directly.
        /// </summary>
        public static string GetDomainSDDL(string DN_Name, out string Domain_DN, string DNS_name, SecurityMasks sMask)
        {
            string full_name = @"LDAP://" + DNS_name + "/" + DN_Name;
            SecurityMasks maskSecurity = sMask;

            DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(full_name);
            entry.Options.SecurityMasks = maskSecurity;

            if (entry.Properties.Contains(Constants.AUDIT_CONFIG_ROOT_AD_CLASS))
            {
                Domain_DN = entry.Properties[Constants.AUDIT_CONFIG_ROOT_AD_CLASS].Value.ToString();
            }
            else Domain_DN = DN_Name;

            return entry.ObjectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
        }

    /// <summary>
    /// Reads the SACL of the domain naming context found in RootDSE and returns only its audit
    /// section, or null when no descriptor comes back.
    /// </summary>
    public static string GetDomainSacl(
        string domain,
        LdapConnection connection)
    {
        var info = new Ellavan.Common.ActiveDirectory.RootDse(connection);
        var sd = Ellavan.Common.ActiveDirectory.Security.SecurityDescriptor.GetObjectAudit(
            connection,
            info.DefaultNamingContext);
        return sd?.GetSddlForm(AccessControlSections.Audit);
    }

    /// <summary>
    /// Get domain SACL.
    /// </summary>
    public static string GetDomainSacl(
        string domain,
        NetworkCredential credential)
    {
        // The connection is opened for this call and disposed when the read returns.
        using(var connection = new LdapConnection(
            new LdapDirectoryIdentifier(domain),
            credential))
        {
            return GetDomainSacl(domain, connection);
        }
    }

    /// <summary>
    /// Set domain SACL.
    /// </summary>
    public static void SetDomainSacl(
        string domain,
        NetworkCredential credential,
        RawSecurityDescriptor securityDescriptor)
    {
        using(var connection = new LdapConnection(
            new LdapDirectoryIdentifier(domain),
            credential))
        {
            var info = new Ellavan.Common.ActiveDirectory.RootDse(connection);
            var path = @"LDAP://" + domain + "/" + info.DefaultNamingContext;
            // Binds as "Domain\UserName" taken from the credential.
            var username = credential.Domain + "\\" + credential.UserName;
            // A plain password is used when present; otherwise the SecurePassword is turned into a
            // string for the DirectoryEntry bind.
            var password = !string.IsNullOrEmpty(credential.Password) ?
                credential.Password :
                Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(
                    credential.SecurePassword);
            using(var entry = new DirectoryEntry(path, username, password))
            {
                // Set the security descriptor
                entry.RefreshCache();
                // Replaces the audit section on the cached descriptor loaded by RefreshCache just
                // before; nothing is written until CommitChanges.
                entry.ObjectSecurity.SetSecurityDescriptorSddlForm(
                    securityDescriptor.GetSddlForm(AccessControlSections.Audit),
                    AccessControlSections.Audit);
                entry.CommitChanges();
            }
        }
    }

    /// <summary>
    /// Opens a connection for the given domain with the credential and disposes it after the read.
    /// </summary>
    public static string GetConfigurationSacl(
        string domain,
        NetworkCredential credential)
    {
        using(var connection = new LdapConnection(
            new LdapDirectoryIdentifier(domain),
            credential))
        {
            return GetConfigurationSacl(domain, connection);
        }
    }

    /// <summary>
    /// Same steps as SetDomainSacl, aimed at the configuration naming context from RootDSE.
    /// </summary>
    public static void SetConfigurationSacl(
        string domain,
        NetworkCredential credential,
        RawSecurityDescriptor securityDescriptor)
    {
        using(var connection = new LdapConnection(
            new LdapDirectoryIdentifier(domain),
            credential))
        {
            var info = new Ellavan.Common.ActiveDirectory.RootDse(connection);
            var path = @"LDAP://" + domain + "/" + info.ConfigurationNamingContext;
            var username = credential.Domain + "\\" + credential.UserName;
            var password = !string.IsNullOrEmpty(credential.Password) ?
                credential.Password :
                Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(
                    credential.SecurePassword);
            using(var entry = new DirectoryEntry(path, username, password))
            {
                // Set the security descriptor
                entry.RefreshCache();
                entry.ObjectSecurity.SetSecurityDescriptorSddlForm(
                    securityDescriptor.GetSddlForm(AccessControlSections.Audit),
                    AccessControlSections.Audit);
                entry.CommitChanges();
            }
        }
    }

    /// <summary>
    /// Returns the audit section of the configuration context's descriptor, or null when none is
    /// returned.
    /// </summary>
    public static string GetConfigurationSacl(
        string domain,
        LdapConnection connection)
    {
        var info = new Ellavan.Common.ActiveDirectory.RootDse(connection);
        var sd = Ellavan.Common.ActiveDirectory.Security.SecurityDescriptor.GetObjectAudit(
            connection,
            info.ConfigurationNamingContext);
        return sd?.GetSddlForm(AccessControlSections.Audit);
    }


        /// <summary>
        /// Reads the schema partition's descriptor through the forest's schema name; Schema_DN gets
        /// the AUDIT_CONFIG_ROOT_AD_CLASS value or DN_Name.
        /// </summary>
        public static string GetSchemaSDDL(string DN_Name, out string Schema_DN, string DNS_name, SecurityMasks sMask)
        {
            SecurityMasks maskSecurity = sMask;
            string name = ConvertDN2CN(DN_Name, false);

            Forest DLLforest = Singleton<DomainConfiguration>.Instance.GetForest(name);
            DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(@"LDAP://" + DNS_name + "/" + DLLforest.Schema.Name);
            entry.Options.SecurityMasks = maskSecurity;
            if (entry.Properties.Contains(Constants.AUDIT_CONFIG_ROOT_AD_CLASS))
                Schema_DN = entry.Properties[Constants.AUDIT_CONFIG_ROOT_AD_CLASS].Value.ToString();
            else Schema_DN = DN_Name;

            return entry.ObjectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.All);
        }

        /// <summary>
        /// change search string to match query i.e. DC=sub,DC=corp,DC=example -> sub.corp.example
        /// reverse - true, then the parts are joined in reverse order: sub.corp.example -> example.corp.sub
        /// </summary>
        public static string ConvertDN2CN(string DN_Name, bool revert)
        {
            // Null input throws here. Only the exact text "DC=" is removed, so
            // "CN=Configuration,DC=a,DC=b" becomes "CN=Configuration.a.b", and lower-case "dc=" is
            // kept.
            string[] str_array = DN_Name.Split(',');
            if (revert)
                Array.Reverse(str_array);
            for (int i = 0; i < str_array.Length; i++)
                str_array[i] = str_array[i].Replace("DC=", string.Empty);

            return string.Join(".", str_array);
        }

    }
}
