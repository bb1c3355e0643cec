/*
 * Resolves the agent settings for one domain controller from an ini file in the application base
 * directory. If the file is missing, it is first created from embedded default text while a global
 * named mutex is held, so several processes do not create it at the same time. Each "name=value"
 * line whose name matches the controller applies one setting on top of the defaults. Any failure
 * while reading returns the defaults.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Properties;

namespace Ellavan.ADA.Common.AgentsHelper
{
    public static class AgentIniFile
    {
        private static readonly string AgentIniFileName = Properties.Resources.STR_AGENT_INI_FILE_NAME;
        private static readonly string AgentIniMutexName = Properties.Resources.STR_AGENT_INI_MUTEX_NAME;
        private static readonly SkipOption AgentFileDefaultSkipOption = SkipOption.None;
        private static readonly bool AgentFileDefaultSuppressWarning = false;

        /// <summary>
        /// The defaults are the caller's useAgent value, SkipOption.None and no warning
        /// suppression.
        /// </summary>
        public static AgentSettings GeDefaultAgentSettings(bool useAgentDefault)
        {
            return new AgentSettings(useAgentDefault, AgentFileDefaultSkipOption, AgentFileDefaultSuppressWarning);
        }

        public static AgentSettings GetAgentSetting(string dcName, bool useAgentDefault)
        {
            string line;

            var agentSetting = GeDefaultAgentSettings(useAgentDefault);
            Trace.TraceInformation(
                $"{nameof(AgentIniFile)}.{nameof(GetAgentSetting)} default AgentSettings:" + agentSetting);

            try
            {
                // The file is always looked up next to the running application, not in the current
                // working directory.
                var agentIniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar), AgentIniFileName);

                try
                {
                    // The mutex name is made global through SynchronizationHelper, so the creation
                    // check is serialised across sessions as well as across processes.
                    using (var mutex = SynchronizationHelper.CreateAllowEveryoneMutex(SynchronizationHelper.CreateGlobalWaitHandleName(AgentIniMutexName)))
                    {
                        mutex.WaitOne();

                        // An existing file is never overwritten; only a missing file is written
                        // from the resource text.
                        if (!File.Exists(agentIniFile))
                        {
                            File.WriteAllText(agentIniFile, Properties.Resources.STR_AGENT_INI_FILE);
                            Trace.TraceInformation($"AgentIniFile has been created. File name: {agentIniFile}");
                        }

                        mutex.ReleaseMutex();
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError($"AgentIniFile has not been created. Error: {e.Message}, StackTrace: {e.StackTrace}");
                }

                var useAgent = agentSetting.UseAgent;
                var skipOption = agentSetting.SkipOption;
                var suppressWarning = agentSetting.SuppressWarning;
                using (var agentIniStream = new StreamReader(File.Open(agentIniFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    // A do-while runs at least once; on an empty file ReadLine returns null, which
                    // the IsNullOrEmpty check skips.
                    do
                    {
                        line = agentIniStream.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            line = line.Trim();
                            // Blank lines and lines starting with '#' after trimming are treated
                            // as comments.
                            if (line.Length != 0 && line[0] != '#')
                            {
                                // Only the text before the first '=' is the key and only the piece
                                // between the first and second '=' is the value. For example,
                                // "DC01 = skip" gives key "DC01" and value "skip".
                                var curLine = line.Split('=');
                                // The key must equal dcName in full, ignoring case, so a short
                                // name does not match a fully qualified one.
                                if (curLine.Length >= 2 &&
                                    string.Compare(curLine[0].Trim(), dcName, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    var settings = curLine[1].Trim();

                                    // Several lines for the same controller add up: one line can
                                    // set the agent flag and another the skip option. A later line
                                    // wins for the same field, and values that are not recognised
                                    // are ignored.
                                    if (string.Equals(settings, Properties.Resources.STR_AGENT_INI_FILE_Skip_Do_Not_Use_Agent, StringComparison.OrdinalIgnoreCase))
                                    {
                                        useAgent = false;
                                    }
                                    else if (string.Equals(settings, Properties.Resources.STR_AGENT_INI_FILE_Skip_Use_Agent, StringComparison.OrdinalIgnoreCase))
                                    {
                                        useAgent = true;
                                    }
                                    else if (string.Equals(settings, Properties.Resources.STR_AGENT_INI_FILE_Skip_Skip, StringComparison.OrdinalIgnoreCase))
                                    {
                                        skipOption = SkipOption.Skip;
                                    }
                                    else if (string.Equals(settings, Properties.Resources.STR_AGENT_INI_FILE_Skip_SkipSilent, StringComparison.OrdinalIgnoreCase))
                                    {
                                        skipOption = SkipOption.SkipSilent;
                                    }
                                    else if (string.Equals(settings, Properties.Resources.STR_AGENT_INI_FILE_SuppressWarning, StringComparison.OrdinalIgnoreCase))
                                    {
                                        suppressWarning = true;
                                    }
                                }
                            }
                        }
                    } while (!agentIniStream.EndOfStream);
                }

                var result = new AgentSettings(useAgent, skipOption, suppressWarning);

                Trace.TraceInformation(
                    $"{nameof(AgentIniFile)}.{nameof(GetAgentSetting)} AgentSettings from AgentIniFile:" +
                    result);

                return result;


            }
            catch (Exception e)
            {
                Trace.TraceError(
                    $"{nameof(AgentIniFile)}.{nameof(GetAgentSetting)} Exception occured:" +
                    e);

                // Values read before the exception are discarded; the caller gets the untouched
                // defaults.
                return agentSetting;
            }
        }
    }
}
