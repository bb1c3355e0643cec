/*
 * Removes the agent service and its directory from every domain controller of a domain, or from
 * one server, as chosen by the command line passed to PerformAction. For a domain, the controllers
 * are listed through DomainControllersProviderCached and each is processed on its own. For each
 * server, the service is uninstalled through InstallAgentHelper and the agent folder under the
 * admin$ share is deleted. Outcomes are kept per server in _errorsDictionary, turned into a
 * summary and appended to an optional log file. Exceptions are traced and not passed to callers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using Ellavan.ADA.Common.Configurations;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.Common.AgentsHelper
{
    public class AgentRemover
    {
        /// <summary>
        /// Service name passed to InstallAgentHelper to find and uninstall the agent.
        /// </summary>
        private readonly String _serviceInstanceName = "EllavanADAgent";
        private readonly String _agentDir = @"\\{0}\admin$\Program Files\Ellavan Auditor\ADAgent";

        /// <summary>
        /// Set by ParseCommandLineOptions; when present, the domain name takes priority over the
        /// server name in PerformAction.
        /// </summary>
        private String _domainDcName = String.Empty;
        private string _serverName = String.Empty;
        private String _logFileName = String.Empty;
        /// <summary>
        /// One message per key (server, domain or "initialization"), kept for the life of this
        /// instance and used by CreateResultString.
        /// </summary>
        private Dictionary<String, String> _errorsDictionary = new Dictionary<String, string>();

        public AgentRemover()
        {
        }

        /// <summary>
        /// Header line for each log entry, with the time converted to UTC.
        /// </summary>
        private String GetTime()
        {
            return
                $"Operation at: {DateTime.Now.ToUniversalTime()}";
        }

        private String GetNewLineString()
        {
            return Environment.NewLine;
        }

        /// <summary>
        /// If no controllers are found or the lookup throws, the reason is recorded under the
        /// domain name and no server is touched.
        /// </summary>
        public void RemoveAgent(String domainName)
        {
            try
            {
                IReadOnlyCollection<String> domainControllers = new DomainControllersProviderCached(true, true).GetDomainControllers(domainName, (AuthenticationInfo)null, true);
                if (domainControllers == null || domainControllers.Count == 0)
                {
                    var strNotFound = "Cannot find domain controllers for " + domainName;
                    Trace.TraceWarning(strNotFound);
                    AddMessageToLog(domainName, strNotFound);
                    return;
                }

                RemoveAgent(domainControllers);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Can't get domain controller: {0}.", ex.ToString());
                AddMessageToLog(domainName, ex.Message);
            }
        }

        /// <summary>
        /// Each server is handled on its own: RemoveAgentFromServer catches its own exceptions, so
        /// one failure does not stop the rest.
        /// </summary>
        public void RemoveAgent(IEnumerable<String> servers)
        {
            foreach (var server in servers)
            {
                var server_ = server;
                RemoveAgentFromServer(server_);
            }
        }

        /// <summary>
        /// Both steps catch their own errors, so the directory is deleted even if the uninstall
        /// failed. The completion message is recorded afterwards, but because only the first
        /// message per key is kept, a server that already logged an error keeps that error in the
        /// summary.
        /// </summary>
        public void RemoveAgentFromServer(string server)
        {
            try
            {
                UninsatallAgentUsingMsi(server);
                RemoveAgentDirectory(server);

                var uninstallLogMessages = "Domain controller {0}: removal has been completed.";
                Trace.TraceInformation(uninstallLogMessages, server);

                AddMessageToLog(server, Properties.Resources.STR_AGENT_REMOVAL_IS_COMPLETED);

            }
            catch (Exception e)
            {
                // Failures that reach this point are only traced and do not appear in the summary.
                Trace.TraceWarning("Unable to remove ADAgent from {0}: {1}", server, e.ToString());
            }
        }

        /// <summary>Uninstalls the ADAgent service</summary>
        /// <param name="server">Server name</param>
        private void UninsatallAgentUsingMsi(string server)
        {
            // An empty error string means the uninstall succeeded. A service that is not installed
            // is recorded as a message, not thrown.
            InstallAgentHelper installAgentHelper = null;
            var error = string.Empty;

            try
            {
                var installerTypeInfo = new InstallAgentHelper(server, _serviceInstanceName, null, null, null);

                installAgentHelper = installerTypeInfo;
                if (installAgentHelper.IsServiceInstalled())
                {
                    installAgentHelper.Uninstall();
                }
                else
                {
                    error = Properties.Resources.STR_AGENT_NOT_INSTALLED;
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Cannot uninstall service {0} on {1}: {2}", _serviceInstanceName, server, e.ToString());
                error = e.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                AddMessageToLog(server, error);
            }
        }

        /// <summary>
        /// Builds the path through the remote admin$ share; a directory that does not exist is
        /// simply skipped.
        /// </summary>
        private void RemoveAgentDirectory(String hostname)
        {
            Exception e = null;

            string directory =
                $@"\\{hostname}\admin$\Program Files\Ellavan Auditor\ADAgent";

            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception ex)
            {
                if (e == null)
                {
                    e = ex;
                    Trace.TraceWarning($"Can't delete directory {directory}: {e.ToString()}");
                    AddMessageToLog(hostname, e.Message);
                }
            }
        }


        /// <summary>
        /// The summary is written even when parsing fails, and in that case it contains
        /// "initialization: invalid parameters supplied". Target names are lowercased before use,
        /// so summary keys appear in lower case.
        /// </summary>
        public void PerformAction(String[] args)
        {
            try
            {

                if (this.ParseCommandLineOptions(args))
                {
                    if (!String.IsNullOrEmpty(_domainDcName))
                    {
                        this.RemoveAgent(_domainDcName.ToLower());
                    }
                    else if (!String.IsNullOrEmpty(_serverName))
                    {
                        this.RemoveAgentFromServer(_serverName.ToLower());
                    }

                }
                else
                {
                    this.AddMessageToLog("initialization", "invalid parameters supplied");
                }

                WriteLogFile(CreateResultString());
            }
            catch (Exception ex)
            {
                Trace.TraceError("Agent removal failed: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Later messages for a key that already has one are dropped.
        /// </summary>
        private void AddMessageToLog(String key, String message)
        {
            if (!this._errorsDictionary.ContainsKey(key))
            {
                this._errorsDictionary.Add(key, message);
            }
        }

        /// <summary>
        /// Lists every recorded key and message, one per line. If nothing was recorded, it writes
        /// "initialization: succeeded" instead.
        /// </summary>
        private String CreateResultString()
        {
            StringBuilder sb = new StringBuilder("Operation summary:");

            sb.AppendLine();
            if (_errorsDictionary.Count > 0)
            {
                foreach (String error in this._errorsDictionary.Keys)
                {
                    sb.AppendLine(String.Format("{0}: {1}", error, this._errorsDictionary[error]));
                }
            }
            else
            {
                sb.AppendLine(String.Format("{0}: {1}", "initialization", "succeeded"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Nothing is written when no log file name was given. Each entry appends the UTC time
        /// line, the summary and an extra blank line.
        /// </summary>
        private void WriteLogFile(String messge)
        {
            if (!String.IsNullOrEmpty(_logFileName))
            {
                try
                {
                    if (!System.IO.File.Exists(_logFileName))
                    {
                        FileFunctions.SafeFileCreate(_logFileName);
                    }
                    using (System.IO.StreamWriter w = new System.IO.StreamWriter(System.IO.File.Open(_logFileName, System.IO.FileMode.Append)))
                    {
                        w.WriteLine(this.GetTime());
                        w.WriteLine(messge);
                        w.WriteLine(this.GetNewLineString());
                    }

                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Can't write to file {0}: {1}", _logFileName, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Expects args[0] to be "-AGENTREMOVER" and args[1] to be "-FOREST_DC_NAME=name" or
        /// "-SERVER_NAME=name", with an optional log file argument in args[2]. The prefixes are
        /// compared case-sensitively, and the value after them must not be empty. For example,
        /// "-SERVER_NAME=DC01" sets _serverName to "DC01".
        /// </summary>
        private bool ParseCommandLineOptions(String[] args)
        {
            Trace.TraceInformation("Parsing command line options.");
            String forestDcNameString = "-FOREST_DC_NAME=";
            String serverNameString = "-SERVER_NAME=";
            String logFileString = "-LOGFILE_NAME=";

            // The targets are reset on each call, so a failed parse cannot reuse names left from
            // an earlier one.
            _domainDcName = string.Empty;
            _serverName = string.Empty;

            if (args.Length > 0
                && args[0] == "-AGENTREMOVER")
            {
                if (args.Length > 1)
                {
                    string parseResult = args[1];
                    if (parseResult.StartsWith(forestDcNameString) && parseResult.Length > forestDcNameString.Length)
                    {
                        _domainDcName = parseResult.Substring(forestDcNameString.Length);
                        Trace.TraceInformation("Forest name for agent deletion {0}", _domainDcName);
                    }
                    else if (parseResult.StartsWith(serverNameString) && parseResult.Length > serverNameString.Length)
                    {
                        _serverName = parseResult.Substring(serverNameString.Length);
                        Trace.TraceInformation("Server name for agent deletion {0}", _serverName);
                    }
                    else
                    {
                        Trace.TraceInformation("Neither domain controller nor server name was specified.");

                    }


                    if (args.Length > 2)
                    {
                        parseResult = args[2];
                        // Drops as many leading characters as "-LOGFILE_NAME=" has (14), so
                        // args[2] is expected to start with that prefix.
                        _logFileName = parseResult.Substring(logFileString.Length);
                        Trace.TraceInformation("Log file name for agent deletion {0}", _logFileName);
                    }
                }
                else
                {
                    Trace.TraceInformation("No parameters were passed.");
                }
            }

            // Returns true only when a domain or server target was parsed; "-AGENTREMOVER" on its
            // own returns false.
            return (!String.IsNullOrEmpty(_domainDcName) || !String.IsNullOrEmpty(_serverName));
        }
    }
}
