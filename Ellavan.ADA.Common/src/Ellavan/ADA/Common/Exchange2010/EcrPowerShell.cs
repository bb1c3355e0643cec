/*
 * Runs PowerShell scripts against a remote Exchange server and builds on that to read and write
 * the admin audit log settings, turn a group name into a DOMAIN\name form, and check the local
 * PowerShell 2.0 install. Every script goes through PowerShellScriptCore. It holds a named mutex
 * for the server, takes a session from the AALValidPowerShellSessionCreator cache or creates one,
 * locks that session's runspace, feeds the script to the session pipeline and joins the results
 * into text. Pipeline failures become EcrPowerShellException through ThrowIfPipelineError, which
 * shortens each error record's text with ExtractPowershellExceptionMessage. The nested
 * AdminAuditLogConfig parses and holds the audit settings that GetAdminAuditLogConfig reads and
 * SetAdminAuditLogConfig writes back.
 */
using System;
using System.Text;
using System.Management;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Security;
using System.Text.RegularExpressions;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using System.Security.AccessControl;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// Implement connection to the remote ExchangeServer via PowerShell commands
    /// </summary>
    public class EcrPowerShell
    {
        /// <summary>
        /// Credentials are used only when no cached session exists for the server and
        /// CreateConnection is called. A cached session is reused no matter which credentials this
        /// instance holds.
        /// </summary>
        private string user = string.Empty;    
        private SecureString pwd = null;
        /// <summary>
        /// DNS name of the Exchange Server to connect to
        /// </summary>
        public readonly string fqdnExchangeSever = string.Empty;

        /// <summary>
        /// Only the server name is null-checked. The user and the SecureString are stored as given
        /// and passed on untouched.
        /// </summary>
        public EcrPowerShell(string fqdnExchangeSever, string user, SecureString pwd)
        {
            Ellavan.Common.Services.ThrowHelper.ThrowIfNull(fqdnExchangeSever, "fqdnExchangeSever");
            this.fqdnExchangeSever = fqdnExchangeSever;
            this.pwd = pwd;
            this.user = user;
        }

        /// <summary>
        /// Run commands in the remote PowerShell session
        /// </summary>
        /// <param name="scriptText">PowerShell Commands</param>
        /// <param name="pipelineOutString">adds: Output-String to the command</param>
        /// <returns>result</returns>
        //!!! it has to be synchronized not only for CurrentSession (SessionRunspaceMODIFICATION),
        //!!! but also for Exchange Admin Audit this commands - it modifies "$ExchangeServer", thus it has to be synchronized also
        public string ExecScript(string scriptText, bool pipelineOutString)
        {   
            // Routing through PowerShellScriptCore means every public call shares the same
            // per-server mutex and runspace lock as the other methods here.
            return PowerShellScriptCore(fqdnExchangeSever, scriptText, pipelineOutString);
        }


        /// <summary>
        /// Returns each pipeline result's ToString on its own line. With pipelineOutString the
        /// script output is piped into Out-String, so it comes back as one formatted text block. A
        /// null or empty scriptText adds no script, so only Out-String (if requested) is run.
        /// </summary>
        private string PowerShellScriptCore(string fqdnExchangeSever, string scriptText, bool pipelineOutString)
        {
            Trace.TraceInformation("   pipelineOutString = " + pipelineOutString.ToString());
            Trace.TraceInformation("PowerShellScriptCore with scriptText=" + scriptText);
            // Step markers ". 1" to ". 9" are appended as execution advances, so the error trace
            // shows how far it got. For example, "scriptText = X. 1. 2. 3" means Invoke threw.
            string scriptPrint = "scriptText = " + scriptText;
            PowerShellSession Session = null;

            System.Threading.Mutex mRunspaceResource = null;
            bool bMutexOwned = false;

            StringBuilder sb = new StringBuilder();
            Session = null;
            mRunspaceResource = null;  

            string strSyncPsMutexName = string.Empty;

            try
            {

                // The name comes from the upper-cased FQDN, so callers that spell the same server
                // in different letter cases wait on the same mutex.
                strSyncPsMutexName = Ellavan.Common.Services.Threading.SynchronizationHelper.CreateGlobalWaitHandleName(string.Format("SyncPowerSollAALx64FluentyfineLabs-{0}", fqdnExchangeSever.ToUpper()));
                mRunspaceResource = Ellavan.Common.Services.Threading.SynchronizationHelper.CreateAllowEveryoneMutex(strSyncPsMutexName);
                // An abandoned mutex is tolerated, because bIgnoreAbandon is true. The wait still
                // leaves this thread as owner, so the run goes on.
                EcrPowerShell.WaitMutexEx(mRunspaceResource, true, strSyncPsMutexName);
                // Set only after the wait returns, so the finally block releases the mutex only if
                // this thread actually acquired it.
                bMutexOwned = true;


                scriptPrint += ". 1";

                // On a cache miss, or a null cached entry, a new session is created with the
                // stored credentials and cached for later calls. A cached session is not tested
                // here; CheckSession is what drops a stale one.
                if (!Singleton<Ellavan.ADA.Common.Configurations.AALValidPowerShellSessionCreator>.Instance.TryGetConnectionFromCache(fqdnExchangeSever, out Session) || Session == null)
                {
                    Session = Singleton<Ellavan.ADA.Common.Configurations.AALValidPowerShellSessionCreator>.Instance.CreateConnection(fqdnExchangeSever, user, pwd);
                    Singleton<Ellavan.ADA.Common.Configurations.AALValidPowerShellSessionCreator>.Instance.AddConnectionToCache(fqdnExchangeSever, Session);
                }

                // Serializes threads in this process that share the cached session object. The
                // commands below are added to that session's own pipeline, which must not be
                // touched concurrently.
                Monitor.Enter(Session.SessionRunspace);

                if (!string.IsNullOrEmpty(scriptText))
                {
                    Session.SessionPipeline.Commands.AddScript(scriptText);
                }
                
                scriptPrint += ". 2";
                // turn output to a string
                if (pipelineOutString)
                {
                    // Added after the script so the script's output flows into Out-String and is
                    // returned as formatted text rather than raw objects.
                    Session.SessionPipeline.Commands.Add("Out-String");
                }

                scriptPrint += ". 3";
                // Execute a script
                System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> resultsPipeline = Session.SessionPipeline.Invoke();

                scriptPrint += ". 4";

                scriptPrint += ". 5";
                //check on error
                if (Session.SessionPipeline != null && Session.SessionPipeline.Error != null && Session.SessionPipeline.Error.Count > 0)
                {
                    throw new Exception("Errors are found");
                }
                scriptPrint += ". 6";

                // Convert records to strings                
                foreach (PSObject obj in resultsPipeline)
                {
                    scriptPrint += ". 7";
                    sb.AppendLine(obj.ToString());
                    scriptPrint += ". 8";
                }

                scriptPrint += ". 9";
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error occured during command execution: " + ex.Message + Environment.NewLine + "scriptPrint = " + scriptPrint + Environment.NewLine + ex.StackTrace);
                // An exception that is already an EcrPowerShellException is passed on unchanged,
                // keeping its ErrorID.
                if (ex is EcrPowerShellException)
                {
                    throw;
                }

                // ThrowIfPipelineError always throws, so whenever a session pipeline exists the
                // caught exception is replaced by an EcrPowerShellException. The bare throw below
                // is reached only when there is no session or pipeline.
                if (Session != null && Session.SessionPipeline != null && ex.Message != null)
                {
                    ThrowIfPipelineError(Session.SessionPipeline, ex.Message);
                }

                throw;
            }
            finally
            {
                // Locks are released in the reverse order of acquisition: first the runspace
                // monitor, then the mutex.
                if (Session != null && Session.SessionRunspace != null)
                {
                    Monitor.Exit(Session.SessionRunspace);
                }

                if (mRunspaceResource != null && bMutexOwned)
                {
                    mRunspaceResource.ReleaseMutex();
                }
            }
            Trace.TraceInformation("script end");
            return sb.ToString();
        }
        
        /// <summary>
        /// Blocks with no timeout until the mutex is acquired. An AbandonedMutexException still
        /// gives the caller ownership. With bIgnoreAbandon it is only logged; otherwise it is
        /// rethrown, and the caller then owns a mutex it did not record. The "passed" trace comes
        /// from the finally block, so it appears even on the rethrow path.
        /// </summary>
        public static void WaitMutexEx(System.Threading.Mutex mut, bool bIgnoreAbandon, string strMutexName)
        {
            try
            {
                string strMutexInfo = "[" + strMutexName + "] waiting...";

                Trace.TraceInformation(strMutexInfo);      

                mut.WaitOne();
            }
            catch (System.Threading.AbandonedMutexException)
            {
                if (bIgnoreAbandon)
                {
                    Trace.TraceWarning("Mutex has been captured by other thread, but this thread has been crashed");
                }
                else
                {
                    Trace.TraceWarning("Mutex has been captured by other thread, but this thread has been crashed");
                    throw;
                }
            }
            finally
            {                
                Trace.TraceInformation("[" + strMutexName + "] passed!");       
            }
        }

        #region Helpers
        /// <summary>
        /// If there are any errors in the pipeline, the exception is thrown.
        /// </summary>
        /// <param name="pipeline">Pipeline to analize</param>
        public static void ThrowIfPipelineError(Pipeline pipeline, string strExceptionMessage)
        {   
            // Always throws an EcrPowerShellException. With no error records, the message is
            // strExceptionMessage and ErrorID is empty. With records, ErrorID joins their fully
            // qualified IDs with ", " and the message joins their shortened texts with newlines.
            // For example, records A and B give ErrorID "A, B".
            string strException = strExceptionMessage;
            string strErrorID = string.Empty;

            if (pipeline != null)    
            {
                if (pipeline.Error != null && pipeline.Error.Count > 0)
                {
                    strException = string.Empty;

                    Trace.TraceWarning("Exceptions has been found. Exception handling ...");

                    string strErrorMessage;
                    bool bInFirst = true;

                    // ReadToEnd drains the error stream, so the records are consumed and a later
                    // check of the same pipeline finds none.
                    foreach (PSObject errItem in pipeline.Error.ReadToEnd())
                    {
                        if (!bInFirst)
                        {
                            strErrorID += ", ";
                            strException += Environment.NewLine;
                        }
                        bInFirst = false;

                        // Each error item must wrap an ErrorRecord. Any other base object makes
                        // this cast throw InvalidCastException out of the method in place of the
                        // EcrPowerShellException.
                        ErrorRecord err = (ErrorRecord)errItem.BaseObject;
                        string strFQErrorID = err.FullyQualifiedErrorId;
                        strErrorMessage = ExtractPowershellExceptionMessage(errItem.ToString());
                        Trace.TraceError("Error catch ErrorID:" + strFQErrorID);
                        Trace.TraceError("Processed Exception:" + strErrorMessage);
                        switch (strFQErrorID)
                        {
                            // For errors from the audit-log config cmdlet, only the first line of
                            // the shortened message is kept.
                            case "Microsoft.Exchange.Management.Tasks.SetAdminAuditLogConfig":
                                {
                                    int ind = strErrorMessage.IndexOf(Environment.NewLine);
                                    if (ind > -1)
                                    {
                                        strErrorMessage = strErrorMessage.Substring(0, ind);
                                    }
                                }
                                break;

                            default:
                                break;
                        }

                        strErrorID += strFQErrorID;
                        strException += strErrorMessage;
                        // Origin details of remote errors are written to the trace only; they do
                        // not change the message or the ID.
                        if (err != null && err is RemotingErrorRecord)
                        {
                            RemotingErrorRecord re = err as RemotingErrorRecord;
                            if (re != null)
                            {
                                string strOrigin = re.OriginInfo.PSComputerName + "=" + re.OriginInfo.RunspaceID.ToString();
                                Trace.TraceError("RemotingErrorRecord: " + strOrigin);
                            }
                        }

                    }
                } //if errors
            } //if pipeline

            throw new EcrPowerShellException(strErrorID, strException);
        } // static void ThrowIfPipelineError

        #endregion

        /// <summary>
        /// Probes the session by reading $ExchangeServer. If that fails and a cached session
        /// exists, the cached entry is removed and the probe runs once more, which creates a fresh
        /// session. If the second attempt fails, or nothing was cached, the failure is rethrown as
        /// a wrapped exception.
        /// </summary>
        public void CheckSession()
        {
            Trace.TraceInformation("CheckSession started ...");
            string scriptText = "$ExchangeServer";

            try
            {
                try
                {
                    PowerShellScriptCore(fqdnExchangeSever, scriptText, false);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("CheckSession failed:" + ex.Message);
                    PowerShellSession Session = null;
                    if (Singleton<Ellavan.ADA.Common.Configurations.AALValidPowerShellSessionCreator>.Instance.TryGetConnectionFromCache(this.fqdnExchangeSever, out Session) && Session != null)
                    {
                        Trace.TraceInformation("Repeat connection procedure after cached connection invalidation");
                        Singleton<Ellavan.ADA.Common.Configurations.AALValidPowerShellSessionCreator>.Instance.RemoveConnectionFromCache(this.fqdnExchangeSever);
                        PowerShellScriptCore(fqdnExchangeSever, scriptText, false);
                        Trace.TraceInformation("Second attempt to check connection to remote PowerShell was successful");
                    }
                    else 
                    {
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    Trace.TraceWarning("CheckSession failed: Inner = " + ex.InnerException.Message);
                }

                // The wrapper carries the server name and the failure's Message, but its inner
                // exception is the failure's own InnerException, not the failure itself.
                throw new Exception(string.Format(Ellavan.ADA.Common.Properties.Resources.STR_CHECKSESSIONEXCEPTION, fqdnExchangeSever, ex.Message), ex.InnerException);
            }

            Trace.TraceInformation("CheckSession successfull completed");
        }

        /// <summary>
        /// Run PowerShell commands which don't return output
        /// </summary>
        /// <param name="scriptText">PowerShell Commands"</param>
        private void ExecScriptWithNoOutput(string scriptText)
        {
            // Output is discarded, but pipeline errors still throw as in PowerShellScriptCore.
            this.PowerShellScriptCore(fqdnExchangeSever, scriptText, false);
        }

        /// <summary>
        /// Sets $ExchangeServer in the shared cached session first, and later calls on the same
        /// session see that variable. It then parses the full "fl" listing into a new
        /// AdminAuditLogConfig, stamps Version on it, and queries the excluded cmdlets separately.
        /// Any failure is rethrown with a prefix and the original exception as inner.
        /// </summary>
        public AdminAuditLogConfig GetAdminAuditLogConfig(string Version)
        {
            Trace.TraceInformation("GetAdminAuditLogConfig function enter");
            AdminAuditLogConfig acfg = null;
            string scriptText = "$ExchangeServer = Get-ExchangeServer $env:COMPUTERNAME";
            try
            {
                this.PowerShellScriptCore(fqdnExchangeSever, scriptText, false);
                string scriptOutput = this.PowerShellScriptCore(fqdnExchangeSever, "Get-ExchangeAdminAuditLog | fl", true);
                Trace.TraceInformation("GetAdminAuditLogConfig scriptOutput: " + scriptOutput);
                Trace.TraceInformation("GetAdminAuditLogConfig Version: " + Version);
                acfg = AdminAuditLogConfig.ParseAdminAuditLogConfig(scriptOutput);
                if (acfg.LogLevel != null)
                {
                    Trace.TraceInformation("GetAdminAuditLogConfig Get-ExchangeAdminAuditLog LogLevel " + acfg.LogLevel);
                }

                acfg.Version = Version;
                scriptText = @"Get-ExchangeAdminAuditLog | fl AdminAuditLogExcludedCmdlets";
                scriptOutput = this.PowerShellScriptCore(fqdnExchangeSever, scriptText, true);
                // Strips the label text and trims only commas from both ends. Whitespace, newlines
                // from Out-String and any braces stay in the value.
                acfg.AdminAuditLogExcludedCmdlets = scriptOutput.Replace("AdminAuditLogExcludedCmdlets :", "").Trim(new char[]{','});
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("GetAdminAuditLogConfig:{0}", ex.Message), ex);
            }

            Trace.TraceInformation("GetAdminAuditLogConfig function exit");
            return acfg;
        }

        /// <summary>
        /// Shortens PowerShell error text. It keeps the text before the first marker found (the
        /// error-ID label, or else the Set-ExchangeAdminAuditLog command text), then the piece from
        /// the error-record type name up to the first backslash-r sequence with everything up to
        /// its first backslash removed, then the tail near "targetobject". It returns the input
        /// unchanged when a needed marker is missing or any step throws.
        /// </summary>
        private static string ExtractPowershellExceptionMessage(string exceptionDetails)
        {
            try
            {
                int startPoint = exceptionDetails.ToUpper().IndexOf("FULLYQUALIFIEDERRORID");

                if (startPoint == -1)
                    startPoint = exceptionDetails.ToLower().IndexOf(".addcommand('set-exchangeadminauditlog').addparameter");

                if (startPoint == -1)
                    return exceptionDetails;

                int startPoint2 = exceptionDetails.ToLower().IndexOf("targetobject");

                int startPoint3 = exceptionDetails.ToLower().IndexOf("system.management.automation.errorrecord");
                // The search text is the two characters backslash and r as they appear in the
                // serialized text, not a carriage return.
                int stopPoint3 = exceptionDetails.ToLower().IndexOf("\\r");

                if (startPoint3 == -1 || stopPoint3 == -1)
                    return exceptionDetails;

                // For example, "...System.Management.Automation.ErrorRecord\Access denied\r..."
                // yields "System.Management.Automation.ErrorRecord\Access denied", and the
                // backslash step below reduces it to "Access denied".
                string errorMessage = exceptionDetails.Substring(startPoint3, stopPoint3 - startPoint3);

                int backSlash = errorMessage.IndexOf("\\");

                if (backSlash > -1)
                {
                    errorMessage = errorMessage.Substring(backSlash + 1);
                }

                Trace.TraceInformation("Processed Exception: " + errorMessage);

                string truncateString = exceptionDetails.Substring(0, startPoint);
                

                truncateString += errorMessage;
                

                try
                {
                   // The tail starts seven characters past the start of the "targetobject" match.
                   // If that Substring throws, the tail is left off and the rest of the result is
                   // kept.
                   truncateString += exceptionDetails.Substring(startPoint2+7);
                }
                catch (Exception)
                {

                }
                
                exceptionDetails = truncateString;
                return exceptionDetails;
            }
            catch (Exception)
            {
                return exceptionDetails;
            }
        }

        /// <summary>
        /// Builds a single Set-ExchangeAdminAuditLog command line from aalConfig. currentConfig is
        /// used only to decide whether the age limit may be sent.
        /// </summary>
        public void SetAdminAuditLogConfig(AdminAuditLogConfig aalConfig, AdminAuditLogConfig currentConfig)
        {
            Trace.TraceInformation("SetAdminAuditLogConfig started ...");
            // Build the "Set-ExchangeAdminAuditLog" PowerShell command
            string scriptText = "Set-ExchangeAdminAuditLog";
            scriptText += " -AdminAuditLogEnabled " + aalConfig.AdminAuditLogEnabled.ToString();

            // An empty cmdlet or parameter list falls back to the quoted wildcard "*". Any other
            // value is inserted verbatim, so it must already be valid PowerShell argument text.
            string strDefault = aalConfig.AdminAuditLogCmdlets == string.Empty ? "\"*\"" : aalConfig.AdminAuditLogCmdlets;
            scriptText += " -AdminAuditLogCmdlets " + strDefault + " ";
            strDefault = aalConfig.AdminAuditLogParameters == string.Empty ? "\"*\"" : aalConfig.AdminAuditLogParameters;
            scriptText += " -AdminAuditLogParameters " + strDefault + " ";


            try
            {
                // Excluded cmdlets come from the filters file, not from
                // aalConfig.AdminAuditLogExcludedCmdlets. The parameter is omitted when the file
                // yields blank text or reading it throws.
                string excludedCmdlets = AdminAuditLogConfig.ParseExcludedCmdletsFromScript();

                if (excludedCmdlets.Trim().Length > 0)
                {
                    scriptText += " -AdminAuditLogExcludedCmdlets " + excludedCmdlets;
                }
            }
            catch (System.Exception)
            {
            }

            

            // The age limit is sent only when it is positive and, if the current config is known,
            // strictly greater than the current value. For example, current 30 and requested 30
            // omits the parameter, while requested 60 adds "-AdminAuditLogAgeLimit 60".
            bool validAgeLimit = aalConfig.AdminAuditLogAgeLimit > 0;
            if (currentConfig != null)
            {
                validAgeLimit &= aalConfig.AdminAuditLogAgeLimit > currentConfig.AdminAuditLogAgeLimit; //it is settable property increment only
            }

            if (validAgeLimit)
            {
                strDefault = Convert.ToString(aalConfig.AdminAuditLogAgeLimit);
                scriptText += " -AdminAuditLogAgeLimit " + strDefault;
            }

            if(aalConfig.Version != null)
            {
                Trace.TraceInformation("SetAdminAuditLogConfig got Version parameter from config ," + aalConfig.Version);
            }
            else
            {
                Trace.TraceInformation("SetAdminAuditLogConfig got Version parameter from config empty ");
            }

            if (aalConfig.LogLevel != null)
            {
                Trace.TraceInformation("SetAdminAuditLogConfig got LogLevel parameter from config ," + aalConfig.LogLevel);
            }
            else
            {
                Trace.TraceInformation("SetAdminAuditLogConfig got LogLevel parameter from config empty ");
            }

            // Only a Version string beginning with "8" adds the log level switch. A null Version
            // skips it.
            if(aalConfig.Version != null && aalConfig.Version.StartsWith("8"))
            {
                scriptText += " -LogLevel BindingOnly ";  //by default should be "-LogLevel BindingOnly" option, because "-AdminAuditLogCmdlets Set-AdminAuditLogConfig  -AdminAuditLogParameters *" command generates warning which is parsed incorrectly
            }

            scriptText = scriptText ?? string.Empty;
            string strText = scriptText ?? string.Empty;
            try
            {
                // Output is discarded. On failure, only the message is kept: the new exception has
                // no inner exception, so the ErrorID of an EcrPowerShellException is not passed
                // on.
                this.PowerShellScriptCore(this.fqdnExchangeSever, strText, true);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("SetAdminAuditLogConfig failed: scriptText = " + ex.Message);
                throw new System.Exception("SetAdminAuditLogConfig failed: " + ex.Message);
            }

            Trace.TraceInformation("SetAdminAuditLogConfig completed");
        }

        /// <summary>
        /// Quotes the name as a single-quoted PowerShell literal, doubling embedded quotes, so
        /// "O'Neil" becomes 'O''Neil'. If the command fails, the result is an empty string. If
        /// parsing the output fails, the method throws.
        /// </summary>
        public string GetAccountNT4Name(string acc_name)
        {
            string result = string.Empty;           

            Trace.TraceInformation("GetAccountNT4Name for account");
            string scriptText = "Get-Group '" + (acc_name ?? string.Empty).Replace("'", "''") + "'";
            string data;

            try
            {
                data = this.PowerShellScriptCore(this.fqdnExchangeSever, scriptText, true);
            }
            catch (Exception ex)
            {
                Trace.TraceError("GetAccountNT4Name:GetPSSession failed: " + ex.Message);
                return string.Empty;
            }
            try
            {
                result = ProcessNT4Name(data);
            }
            catch (Exception ex)
            {
                string strErr = "GetAccountNT4Name:GetAuthenticationNT4Name failed: " + ex.Message;
                Trace.TraceInformation("GetAccountNT4Name failed" + strErr);
                throw new Exception(strErr, ex.InnerException);
            }
            Trace.TraceInformation("GetAccountNT4Name successfull completed");

            return result;
        }
        
        /// <summary>
        /// Takes the last "Identity" and "SamAccountName" values from the listing. The domain is
        /// the Identity text before its first '/'. For example, Identity "dom.local/Users/Admins"
        /// with SamAccountName "Admins" and a resolved NetBIOS name "dom" gives "DOM\Admins". The
        /// result is empty when there is no Identity value or the NetBIOS lookup fails.
        /// </summary>
        private static string ProcessNT4Name(string data)
        {
            string distinguishedName = string.Empty;
            string cn = string.Empty;

            // Splitting on both separators handles CRLF and bare LF output. Empty entries are
            // dropped, so blank lines are never matched.
            string[] keyValue = data.Split(new string[]{Environment.NewLine, "\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in keyValue)
            {
                if (entry.StartsWith("Identity"))
                {
                    int startPoint = entry.IndexOf(':') + 1;
                    // A label whose colon is the last character is skipped, leaving the previous
                    // value in place.
                    if (startPoint > 0 && startPoint < entry.Length)
                    {
                        distinguishedName = entry.Substring(startPoint).Trim();
                    }
                }               
                else if (entry.StartsWith("SamAccountName"))
                {
                    int startPoint = entry.IndexOf(':') + 1;
                    if (startPoint > 0 && startPoint < entry.Length)
                    {
                        cn = entry.Substring(startPoint).Trim();
                    }
                }
            }
            {
                string result = string.Empty;
                if (distinguishedName.Length > 0)
                {

                    int index;

                    string netBiosName = string.Empty;
                    index = distinguishedName.IndexOf('/');
                                        
                    string domain =  index > -1 ? distinguishedName.Substring(0, index) : distinguishedName.Substring(0);    
                    if (Singleton<Ellavan.ADA.Common.Configurations.NetBiosNameResolver>.Instance.GetNetBIOSName(domain, out netBiosName))
                    {
                        result = netBiosName.ToUpper() + "\\" + cn;
                    }
                }

                return result;
            }
        }
     
        /// <summary>
        /// Throws the resource message when PowerShell2IsInstalled finds no suitable registry
        /// entry.
        /// </summary>
        public static void ThrowExceptionIfPowerShell2IsNotInstalled()
        {
            if (!PowerShell2IsInstalled())
            {
                Trace.TraceWarning(
                  "The PowerShell2 is not installed. Fullfill installation according to AdminAudit.pdf (chapter 2.5.3 Update Windows Power Shell section)");

                throw new System.Exception(Ellavan.ADA.Common.Resources.ResourceEx.PowershellNotInstalled);
            }
        }

        /// <summary>
        /// Converts a CLR version string to an integer (e.g. "v4.0.30319" = 4), 
        /// using the major version number
        /// </summary>
        /// <param name="str">The version string to convert</param>
        /// <returns>An integer representing the CLR version, if the version string prefix is known 
        /// (e.g. "v2.0.50727" : 2, "v4.0.3019" : 4) ,
        /// otherwise 0</returns>
        public static int GetCLRVersionFromString(string str)
        {
            // Matches by containment, not prefix, and "v2.0" is checked before "v4.0". Any other
            // text maps to 0.
            if (str.Contains("v2.0"))
                return 2;
            if (str.Contains("v4.0"))
                return 4;
            return 0;
        }

        /// <summary>
        /// reads from registry the version of the CLR runtime used by PowerShell. 
        /// </summary>
        /// <param name="rk">The registry key to read from</param>
        /// <returns>the version of the CLR runtime, 0 of not found </returns>
        public static int GetPowershellRuntime(RegistryKey rk)
        {
            // A missing value reads as "", and a non-string value also counts as missing; both
            // return 0.
            object strVal = rk.GetValue("PowerShellVersion", "");
            if (!(strVal is string) || ((string)strVal == ""))
            {
                return 0;
            }

            return GetCLRVersionFromString((string)strVal);
        }

        /// <summary>
        /// Returns true if any subkey under SOFTWARE\Microsoft\PowerShell has Install "1" and a
        /// PowerShellEngine subkey whose PowerShellVersion contains "2.0". The search stops at the
        /// first match. A missing root key returns false.
        /// </summary>
        public static bool PowerShell2IsInstalled()
        {
            RegistryKey key;
            bool bInstalled = false;

            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell");
            if (rk == null)
            {
                return false;
            }

            foreach (string keyName in rk.GetSubKeyNames())
            {
                key = rk.OpenSubKey(keyName, false);                
                string sInstalled = key.GetValue("Install", "").ToString();
                if (sInstalled != "1")
                {
                    continue;
                }

                key = key.OpenSubKey("PowerShellEngine");

                string psVersion = string.Empty;
                if (key != null)
                {
                    int runtimeVersion = GetPowershellRuntime(key);
                    Trace.TraceInformation("PsRuntimeVersion: "+ runtimeVersion.ToString());

                    // When this process runs on CLR 2, engines whose recorded runtime reads above
                    // 2 are skipped.
                    if (System.Environment.Version.Major == 2 && runtimeVersion > 2)
                    {
                        continue;
                    }

                    psVersion = key.GetValue("PowerShellVersion", string.Empty).ToString();
                    bInstalled = psVersion.Contains("2.0");
                }
                else
                {
                    Trace.TraceWarning("PowerShell Engine Verion '2.0' found in registry");
                }

                Trace.TraceInformation("PowerShell Version: checking " + psVersion + " v. " + sInstalled);
                if (bInstalled)
                {
                    break;
                }
            }

          

            return bInstalled;
        }

        #region AdminAuditLog Config

        ///<summary>
        /// Administrator AuditLog config description
        ///</summary>
        public class AdminAuditLogConfig
        {             
            /// <summary>
            /// Defaults give an enabled log, wildcard cmdlets and parameters, and a 30-day age
            /// limit. The parser starts from these values, so any setting missing from the output
            /// keeps its default.
            /// </summary>
            public bool   AdminAuditLogEnabled = true;
            public string AdminAuditLogCmdlets= "\"*\"";
            public string AdminAuditLogParameters= "\"*\"";
            public int AdminAuditLogAgeLimit = 30;
            /// <summary>
            /// The initializer runs on every construction, so each new instance, including those
            /// the parser creates, reads the filters file.
            /// </summary>
            public string AdminAuditLogExcludedCmdlets = ParseExcludedCmdletsFromScript();
            public string LogLevel;
            public string Version;

           
            /// <summary>
            /// Parese excluded commandlets from script filter file
            /// </summary>
            /// <returns></returns>
            public static string ParseExcludedCmdletsFromScript()
            {
                StreamReader reader;
                string filterList;
                string result = string.Empty;

                try
                {
                    // The path is relative to the application's startup folder. Lines are
                    // lowercased and joined with no separator, then only the text after the first
                    // "<users>" is kept, or the whole text if that marker is absent. For example,
                    // lines "<USERS>" and "Set-X, Get-Y" give "set-x, get-y". Any read error gives
                    // an empty string.
                    reader = new StreamReader(Application.StartupPath + @"\Tools\etc\filters.dat");
                    filterList = string.Empty;
                    while (reader.EndOfStream != true)
                        filterList += reader.ReadLine().ToLower();
                    reader.Close();

                    string srch = "<users>";
                    int stPos = filterList.IndexOf(srch, 0);
                    if (stPos >= 0)
                    {
                        filterList = filterList.Substring(stPos + srch.Length).Trim();
                    }

                    result = filterList;
                }
                catch (System.Exception ex)
                {
                    Trace.TraceInformation("Failed to get cmdlet filter list from the filter.dat file. {0}", new object[] { ex.Message });
                    result = string.Empty;
                }

                return result;
            }



            /// <summary>
            /// Parse the scripts' output
            /// </summary>
            /// <param name="strOutput"></param>
            /// <returns></returns>
            internal static AdminAuditLogConfig ParseAdminAuditLogConfig(string strOutput)
            {
                // Lines are recognized by their leading property name, and values are read after
                // the first ':'. Unrecognized lines are ignored. If a property appears more than
                // once, the later value wins.
                string age_str;

                // Create an instance
                AdminAuditLogConfig aalConfig = new AdminAuditLogConfig();

                // Parse the scripts' output
                string[] keyValue = strOutput.Split(new string[]{Environment.NewLine, "\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries);

                foreach (string entry in keyValue)
                {
                    if (entry.StartsWith("AdminAuditLogEnabled"))
                    {                        
                        int startPoint = entry.IndexOf(':') + 1;
                        if (startPoint > 0 && startPoint < entry.Length)
                        {
                            // Convert.ToBoolean accepts only True or False text. Anything else
                            // throws out of the parser, because only the age limit branch catches
                            // errors.
                            aalConfig.AdminAuditLogEnabled =
                              Convert.ToBoolean(entry.Substring(startPoint).Trim());
                        }
                    }
                    else if (entry.StartsWith("AdminAuditLogCmdlets"))
                    {
                        int startPoint = entry.IndexOf(':') + 1;
                        if (startPoint > 0 && startPoint < entry.Length)
                        {
                            // Braced list output such as "AdminAuditLogCmdlets : {*}" becomes "*".
                            aalConfig.AdminAuditLogCmdlets = ExtractBracedValue(entry);
                        }
                    }
                    else if (entry.StartsWith("AdminAuditLogParameters"))
                    {
                        int startPoint = entry.IndexOf(':') + 1;
                        if (startPoint > 0 && startPoint < entry.Length)
                        {
                            aalConfig.AdminAuditLogParameters = ExtractBracedValue(entry);
                        }
                    }
                    else if (entry.StartsWith("AdminAuditLogExcludedCmdlets"))
                    {
                        int startPoint = entry.IndexOf(':') + 1;
                        if (startPoint > 0 && startPoint < entry.Length)
                        {
                            aalConfig.AdminAuditLogExcludedCmdlets = ExtractBracedValue(entry);                          
                        }
                    }
                    else if (entry.StartsWith("LogLevel"))
                    {
                        int startPoint = entry.IndexOf(':') + 1;
                        if (startPoint > 0 && startPoint < entry.Length)
                        {
                            // The character right after ':' is skipped as well, and the trim
                            // removes the remaining padding.
                            aalConfig.LogLevel = entry.Substring(startPoint + 1).Trim();
                        }
                    }
                    else if (entry.StartsWith("AdminAuditLogAgeLimit"))
                    {
                        try
                        {
                            int startPoint = entry.IndexOf(':') + 1;
                            if (startPoint > 0 && startPoint < entry.Length)
                            {
                                // The value is time-span text, and only the whole days before the
                                // first '.' are kept. For example, " 90.00:00:00" gives " 90",
                                // which converts to 90. Text without a dot at index 2 or later
                                // sets the limit to 0, as does a conversion failure.
                                age_str = entry.Substring(startPoint);

                                int firstDot = age_str.IndexOf('.');
                                // Covert the string into int
                                if (firstDot > 1)
                                {
                                    age_str = age_str.Substring(0, firstDot);
                                    Trace.TraceInformation("AdminAuditLogAgeLimit:" + age_str);
                                    aalConfig.AdminAuditLogAgeLimit = 
                                      Convert.ToInt32(age_str);
                                }
                                else
                                {
                                    aalConfig.AdminAuditLogAgeLimit = 0;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Trace.TraceError("Parse AdminAuditLogAgeLimit error: {0}", new object[] { ex.ToString() });
                            Trace.TraceInformation("ParseFromString failed:" + entry + " ... use default limit = 0");

                            aalConfig.AdminAuditLogAgeLimit = 0;
                        }
                    }
                }

                return aalConfig;
            }

            internal static string ExtractBracedValue(string outputEntry)
            {
                // Keeps the text after the first '{', trimmed, and drops its last character,
                // assumed to be '}'. With no '{' the whole trimmed entry loses its last character.
                // An empty remainder makes the Substring throw.
                outputEntry = outputEntry.Substring(outputEntry.IndexOf('{') + 1).Trim();
                outputEntry = outputEntry.Substring(0, outputEntry.Length - 1); //take off '}' last symbol
                return outputEntry;
            }
            #endregion
        }

      
    } 
}
