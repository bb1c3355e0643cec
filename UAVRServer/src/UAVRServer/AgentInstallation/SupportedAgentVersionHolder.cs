/*
 * Loads the supported agent version ranges from an XML file once, at construction, and answers
 * whether an agent version may work with a given server version.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UAVR.Common;

namespace UAVRServer.AgentInstallation
{
    internal class SupportedAgentVersionHolder
    {
        private SupportedAgentVersions supportedVersions;
        private readonly ILogger logger;

        /// <summary>
        /// Any read or parse error is logged and leaves an empty list, so only an agent equal to
        /// the server version is then supported.
        /// </summary>
        public SupportedAgentVersionHolder(ILogger logger, string fileName)
        {
            try
            {
                this.logger = logger;
                XmlSerializer serializer = new XmlSerializer(typeof(SupportedAgentVersions));
                using (StreamReader reader = new StreamReader(fileName))
                {
                    SupportedVersions = (SupportedAgentVersions)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                SupportedVersions = new SupportedAgentVersions();
                logger.Error("Failed to load the list of supported agent versions", ex);
            }
        }

        private SupportedAgentVersions SupportedVersions
        {
            get { return supportedVersions; }
            set { supportedVersions = value; }
        }

        /// <summary>
        /// An absent range bound takes the server version. With MinVersion 2.0, no MaxVersion and
        /// server 3.1, agents 2.0 through 3.1 pass. If no range matches, exact equality with the
        /// server version still passes.
        /// </summary>
        public bool IsVersionSupported(Version agentVersion, Version serverVersion)
        {
            foreach (AgentVersionRange range in SupportedVersions.Versions)
            {
                Version maxVersion = range.MaxVersion ?? serverVersion;
                Version minVersion = range.MinVersion ?? serverVersion;
                if (agentVersion >= minVersion && agentVersion <= maxVersion)
                {
                    return true;
                }
            }

            return agentVersion == serverVersion;
        }
    }
}
