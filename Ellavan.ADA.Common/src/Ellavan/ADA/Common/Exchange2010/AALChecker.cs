/*
 * Checks whether Exchange 2010 servers are ready for admin audit log (AAL) auditing and applies
 * the missing configuration. CheckReadinessAAL gathers the servers of a domain or forest and
 * requires PowerShell 2. It then probes servers one by one through CheckReadinessAALByServer,
 * which loads a server's audit log settings over a remote session and compares them with a default
 * AdminAuditLogConfig through AldNotDefined. Servers whose settings differ are recorded in
 * needConfigAALServers as AALParamConfig entries; ShowWillBeChanged describes these to the user
 * and ConfigureAALServers applies them. Problems are collected per domain or server in string
 * dictionaries through AddError rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using System.Security;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class AALChecker
    {
        /// <summary>
        /// Kinds of pending change: rewriting the audit log settings, or letting the PowerShell
        /// application pool run in FullLanguage mode, which ConfigureAALServers does not carry out
        /// itself.
        /// </summary>
        public enum WhatToDo
        { ToConfigureAdminAuditLog, ToAllowFullLanguageIIS }

        /// <summary>
        /// One pending change for one server; ConfigureAALServers sets successConfigure after it
        /// attempts the change.
        /// </summary>
        public class AALParamConfig
        {
            public bool successConfigure = false;
            public WhatToDo whatToDo; 
            /// <summary>
            /// The settings as read from the server, not the target values; the target is always a
            /// default AdminAuditLogConfig.
            /// </summary>
            public EcrPowerShell.AdminAuditLogConfig aalConfig = null;

            public AALParamConfig(WhatToDo whatToDo, EcrPowerShell.AdminAuditLogConfig aalConfig)
            {
                this.whatToDo = whatToDo;
                this.aalConfig = aalConfig;
            }

            /// <summary>
            /// Copied into the target settings before writing so both carry the same version; empty
            /// when no settings were read.
            /// </summary>
            public string Version
            {
                get
                {
                    if (null != aalConfig)
                        return this.aalConfig.Version;
                    else
                        return string.Empty;
                }  
            }

            /// <summary>
            /// Compares two comma-separated lists case-insensitively and ignoring order: after
            /// lowering case, ", " collapses to "," and each double space becomes a comma, then
            /// empty items are dropped. Example: "A, B" and "b,a" both give the items a and b, so
            /// they match. Lists with different item counts never match. Neither argument may be
            /// null, because ToLower is called on both.
            /// </summary>
            public static bool EqualStringAsList(string strList1, string strList2)
            {
                strList1 = strList1.ToLower();
                strList2 = strList2.ToLower();

                // Repeating until no match remains handles runs such as a comma followed by two
                // spaces, where one replacement leaves a new ", ".
                do
                {
                    strList1 = strList1.Replace(", ", ",");
                }
                while (strList1.IndexOf(", ") >= 0);
                do
                {
                    strList1 = strList1.Replace("  ", ",");
                }
                while (strList1.IndexOf("  ") >= 0);
                do
                {
                    strList2 = strList2.Replace(", ", ",");
                }
                while (strList2.IndexOf(", ") >= 0);
                do
                {
                    strList2 = strList2.Replace("  ", ",");
                }
                while (strList2.IndexOf("  ") >= 0);

                List<string> firstNames = new List<string>(strList1.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                List<string> secondNames = new List<string>(strList2.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                if (secondNames.Count != firstNames.Count)
                    return false;

                foreach (string item in firstNames)
                {
                    if (!secondNames.Contains(item))
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Builds the user-facing text of what configuring will change: one resource line each
            /// for the enabled flag, an age limit below the default, and a log level other than
            /// verbose. Differing cmdlet, parameter or excluded-cmdlet settings add a single
            /// warning that points to Configuration\AMMRole.ps1 under the application's startup
            /// folder. The IIS case returns a fixed message; otherwise the result is empty.
            /// </summary>
            public string ShowWillBeChanged()
            { 
                string text = string.Empty;

                if (whatToDo == WhatToDo.ToConfigureAdminAuditLog)
                {
                    if (aalConfig != null)
                    {
                        EcrPowerShell.AdminAuditLogConfig defaultV = new EcrPowerShell.AdminAuditLogConfig();

                        if (aalConfig.AdminAuditLogEnabled != defaultV.AdminAuditLogEnabled)
                            text += string.Format(Properties.Resources.AuditWizardAALLogEnabled) + System.Environment.NewLine;
                        if (aalConfig.AdminAuditLogAgeLimit < defaultV.AdminAuditLogAgeLimit)
                            text += string.Format(Properties.Resources.AuditWizardAALAgeLimit, defaultV.AdminAuditLogAgeLimit) + System.Environment.NewLine;
                        if (aalConfig.LogLevel != null && aalConfig.LogLevel.ToLower() != "verbose")
                            text += string.Format(Properties.Resources.AuditWizardAALLogLevel) + System.Environment.NewLine;
                        if ((aalConfig.AdminAuditLogCmdlets != defaultV.AdminAuditLogCmdlets) ||
                            (aalConfig.AdminAuditLogParameters != defaultV.AdminAuditLogParameters) ||
                            !EqualStringAsList(aalConfig.AdminAuditLogExcludedCmdlets, defaultV.AdminAuditLogExcludedCmdlets))
                        {
                            // If building the script path or formatting the warning throws, only
                            // the warning is left out.
                            try
                            {
                                string addMailboxManagementRole = System.Windows.Forms.Application.StartupPath + @"\Configuration\AMMRole.ps1";
                                string addAllFilter = string.Format(Properties.Resources.AuditWizardAALCmdletsWarning, addMailboxManagementRole);
                                text += addAllFilter;
                            }
                            catch (Exception) { }
                        }
                    }
                }
                else if (whatToDo == WhatToDo.ToAllowFullLanguageIIS)
                { 
                    text += Properties.Resources.STR_CONFIGAALWIZARD;
                }
                 
                return text;
            }
        }

        /// <summary>
        /// With forestScope the servers come from the whole forest through ServerCatalogs;
        /// otherwise they come from the domain's list, whose load errors are also reported. Returns
        /// false when no servers are found, PowerShell 2 is missing or no server passes.
        /// lstServer2010, ps2Installed, needConfigAALServers and errorsCheck are outputs filled for
        /// the caller.
        /// </summary>
        public static bool CheckReadinessAAL(string userName, SecureString userPwd, bool exitIfNotReady, string domainName, bool forestScope, 
            ref List<Configurations.ServerCatalog> lstServer2010,  ref bool ps2Installed,
            ref Dictionary<string, List<AALChecker.AALParamConfig>> needConfigAALServers, ref Dictionary <string, string> errorsCheck)
        {
            bool result = true;
            string serverName;             

            List<string> exchListErrors = new List<string>();
            try
            {
                
                if (forestScope)
                {
                    lstServer2010 = ServerCatalogs(domainName);                   
                }
                else
                {
                    lstServer2010 = Configurations.ExchangeConfiguration3.Instance.GetServers2010ByDomain(domainName);
                    List<string> errorsFromExchList = Configurations.ExchangeConfiguration3.Instance.GetExchListErrors(domainName);
                    exchListErrors = errorsFromExchList;
                }                 
            }
            catch (Exception ex)
            {
                // A failure to load servers is recorded against the domain, and the method goes on
                // with whatever lstServer2010 already holds.
                string msg = "Can't get Exchange servers from Configuration. Error: " + ex.ToString();               
                Trace.TraceWarning(msg); 
                AddError(domainName, ex.Message, ref errorsCheck);
            }
                       
            foreach (string exchListError in exchListErrors)
            {
                Trace.TraceWarning("\tError found in Exchange servers list: " + exchListError);
                AddError(domainName, exchListError, ref errorsCheck);
            }

            Trace.TraceInformation("{0}: found Exchange servers amount: {1}", domainName, lstServer2010.Count); 

            if (0 == lstServer2010.Count)
            {
                result = false;
            }
            else
            {
                // No server can be queried without PowerShell 2, so the method returns at once.
                // ps2Installed is left untouched when no servers were found.
                if (!EcrPowerShell.PowerShell2IsInstalled())
                {
                    Trace.TraceInformation("-Exchange servers present, but PowerShell V2 is not yet installed.");
                    ps2Installed = false;
                    result = false;

                    return result;
                }
                else
                    ps2Installed = true;

                // Passed by ref into each per-server call: once one server's settings are loaded
                // into it, later calls skip loading and return false.
                EcrPowerShell.AdminAuditLogConfig aal_config = null;
                foreach (Configurations.ServerCatalog server2010 in lstServer2010)
                {
                    serverName = server2010.Name + " in domain " + server2010.Domain;

                    // This Version value is reported as a PowerShell application pool that cannot
                    // run in FullLanguage mode, and no session is opened.
                    if (server2010.Version == "IisLanguageMode")
                    {
                        AddError(serverName, server2010.Name + " - PowerShell Application Pool cannot be launched in FullLanguage mode.", ref errorsCheck);
                        result = false;
                    }
                    else
                    {
                        try
                        {
                            result = CheckReadinessAALByServer(server2010.Name, server2010.Version, userName, userPwd, ref needConfigAALServers, ref errorsCheck, ref aal_config);
                        }
                        catch (Exception ex)
                        {
                            result = false;
                            Trace.TraceWarning("Test AAL is failed for {0} servers. Error: {1}", serverName, ex);
                        }
                    }

                    
                    // result holds only the latest server's outcome. The loop stops at the first
                    // failure when exitIfNotReady is set and at the first success in every case,
                    // so true is returned only if some server passed.
                    if (!result && exitIfNotReady)
                        break;

                    if (result == true)
                    {
                        break;  //there are AAL servers, we don't see any problems
                    }
                }
            }                    

            return result;
        }
        
        /// <summary>
        /// Each ToConfigureAdminAuditLog entry opens a session to its server key and writes a
        /// default AdminAuditLogConfig carrying the read Version, with the read settings passed
        /// alongside. ToAllowFullLanguageIIS entries are only marked unsuccessful. Returns false if
        /// any session or write failed; errorsFix keeps one message per server, and a later failure
        /// replaces an earlier one.
        /// </summary>
        public static bool ConfigureAALServers(string userName, SecureString userPwd, Dictionary<string, List<AALChecker.AALParamConfig>> needConfigAALServers, Dictionary<string, string> errorsFix)
        {
            bool result = true;
            string fqdn;

            foreach (KeyValuePair<string, List<AALChecker.AALParamConfig>> keyValuePair in needConfigAALServers)
            {                 
                foreach (AALChecker.AALParamConfig param in keyValuePair.Value)
                {
                    switch (param.whatToDo)
                    {
                        case WhatToDo.ToConfigureAdminAuditLog:
                            fqdn = keyValuePair.Key;
                            EcrPowerShell ps = new EcrPowerShell(fqdn, userName, userPwd);
                            try
                            {
                                ps.CheckSession();
                                try
                                {

                                    EcrPowerShell.AdminAuditLogConfig ecrDefaultV = new EcrPowerShell.AdminAuditLogConfig();
                                    ecrDefaultV.Version = param.Version;

                                    ps.SetAdminAuditLogConfig(ecrDefaultV, param.aalConfig);

                                    param.successConfigure = true;
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceInformation("Some errors during fix AdminAuditLogToLog");
                                    errorsFix[fqdn] = ex.Message;
                                    param.successConfigure = false;
                                    result = false;
                                }
                            }
                            catch (Exception sessionEx)
                            {
                                Trace.TraceInformation("Could not configure admin audit log on ");
                                errorsFix[fqdn] = sessionEx.Message;
                                param.successConfigure = false;
                                result = false;
                            }
                            break;

                        case WhatToDo.ToAllowFullLanguageIIS:
                            param.successConfigure = false;
                            break;

                        default:
                            break;
                    }
                }               
            }

            return result;
        }

        /// <summary>
        /// Reads the server's settings only while aalConfig is null. Returns true only if the
        /// session works, the settings load, IsAdminAuditEnabled accepts them and AldNotDefined
        /// finds no difference. On a difference, a ToConfigureAdminAuditLog entry is added under
        /// fqdn, creating that server's list on first use, and false is returned. Session and load
        /// failures go into errorsCheck under fqdn.
        /// </summary>
        public static bool CheckReadinessAALByServer(string fqdn, string Version, string userName, SecureString userPwd, ref Dictionary<string, List<AALChecker.AALParamConfig>> needConfigAALServers, ref Dictionary<string, string> errorsCheck, ref EcrPowerShell.AdminAuditLogConfig aalConfig)
        {
            Trace.TraceInformation("\r\nStart checking whether server can be audited with AAL audit method...");

            bool result = false;

            EcrPowerShell ps = new EcrPowerShell(fqdn, userName, userPwd);

            try
            {
                ps.CheckSession();  
                try
                {
                    if (aalConfig == null)
                    {
                        aalConfig = ps.GetAdminAuditLogConfig(Version);
                        result = ExchangeAuditChecker.IsAdminAuditEnabled(aalConfig, string.Empty);
                        if (AldNotDefined(aalConfig))
                        {
                            if (!needConfigAALServers.ContainsKey(fqdn))
                            {
                                needConfigAALServers[fqdn] = new List<AALParamConfig>();
                            }

                            needConfigAALServers[fqdn].Add(new AALParamConfig(WhatToDo.ToConfigureAdminAuditLog, aalConfig));
                            result = false;
                        } 
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    Trace.TraceError("Loading AdminAuditLogConfig failed. Reason {0}", ex);
                    AddError(fqdn, ex.Message, ref errorsCheck);
                }
            }
            catch (Exception sessionEx)
            {
                result = false;
                Trace.TraceInformation("\tPowerShell session can not be created. Reason:" + sessionEx.Message);
                AddError(fqdn, sessionEx.Message, ref errorsCheck);
            }
                                                              
            Trace.TraceInformation("Finished.");
            return result;
        }

        /// <summary>
        /// True when any setting differs from the default: enabled flag, parameters, cmdlets, or
        /// excluded cmdlets compared as unordered lists. It is also true when the age limit is
        /// shorter than the default or a non-null log level is not verbose in any case. A longer
        /// age limit passes.
        /// </summary>
        private static bool AldNotDefined(EcrPowerShell.AdminAuditLogConfig aalConfig)
        {
            EcrPowerShell.AdminAuditLogConfig defaultV = new EcrPowerShell.AdminAuditLogConfig();
            bool result = false;
            result = result || (aalConfig.AdminAuditLogEnabled != defaultV.AdminAuditLogEnabled);
            result = result || (aalConfig.AdminAuditLogParameters != defaultV.AdminAuditLogParameters);
            result = result || (aalConfig.AdminAuditLogCmdlets != defaultV.AdminAuditLogCmdlets);
            result = result || !AALParamConfig.EqualStringAsList(aalConfig.AdminAuditLogExcludedCmdlets, defaultV.AdminAuditLogExcludedCmdlets);
            result = result || (aalConfig.AdminAuditLogAgeLimit < defaultV.AdminAuditLogAgeLimit);
            if (aalConfig.LogLevel != null)
                result = result || (aalConfig.LogLevel.ToLower() != "verbose");
            return result;
        }
         
        /// <summary>
        /// Several errors for one key are joined into a single newline-separated message instead of
        /// replacing the earlier one.
        /// </summary>
        private static void AddError(string key, string error, ref Dictionary<string, string> errorsCheck)
        {
            if (errorsCheck.ContainsKey(key))
                errorsCheck[key] += Environment.NewLine + error;
            else
                errorsCheck[key] = error;
        }

        /// <summary>
        /// Forest servers for domainName must pass both Exchange2010RTMOrHigherFilter and that
        /// domain's OmitExchangeServerListRecordFilter2010, combined through AndOperation.
        /// </summary>
        public static List <Configurations.ServerCatalog> ServerCatalogs(string domainName)
        {
            var filter = new CompositeFilter<Configurations.ServerCatalog, AndOperation>(() => new AndOperation())
            {
                new Configurations.Exchange2010RTMOrHigherFilter(),
                new Configurations.OmitExchangeServerListRecordFilter2010(domainName)
            };

            List<Configurations.ServerCatalog> lstServer2010 = Configurations.ExchangeConfiguration.Instance.GetForestExchangeServers(domainName, filter);
            return lstServer2010;
        }
    }
}
