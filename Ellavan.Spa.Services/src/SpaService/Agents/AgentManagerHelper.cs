// Written from its callers (ServiceHostProxy, which loads the supported agent versions into the console configuration; AgentManager, which checks the farm's agent against them).
using System;
using System.Collections.Generic;
using System.IO;
using Common.Logging;

namespace Ellavan.Spa.Services.SpaService
{
    internal static class AgentManagerHelper
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The agent versions the instance also works with besides its own, one version a line in
        /// the file (blank lines and lines starting with '#' skipped). Null when the file is missing
        /// or cannot be read, so the caller keeps its default.
        /// </summary>
        public static HashSet<Version> TryLoadSupportedAgentVersions(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                Logger.Info("File with supported agent versions wasn't found.");
                return null;
            }

            try
            {
                var versions = new HashSet<Version>();
                foreach (var line in File.ReadAllLines(fileName))
                {
                    var text = line.Trim();
                    if (text.Length == 0 || text.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    versions.Add(Version.Parse(text));
                }
                return versions;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                Logger.Error(string.Format("Unable to load supported agent versions from '{0}'.", fileName), e);
                return null;
            }
        }

        /// <summary>The agent of the product's own version always fits; another one only when listed.</summary>
        public static bool IsSupportedAgentVersion(Version agentVersion, Version productVersion, ICollection<Version> supportedAgents)
        {
            if (agentVersion == null)
                return false;
            return agentVersion == productVersion || (supportedAgents != null && supportedAgents.Contains(agentVersion));
        }
    }
}
