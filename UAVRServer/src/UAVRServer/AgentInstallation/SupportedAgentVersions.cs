/*
 * Root object for XML deserialization of the supported version list. The collection is created
 * once and exposed only through a getter, so callers fill it rather than replace it.
 */
using System.Collections.ObjectModel;

namespace UAVRServer.AgentInstallation
{
    public class SupportedAgentVersions
    {
        private readonly Collection<AgentVersionRange> versions;

        public SupportedAgentVersions()
        {
            versions = new Collection<AgentVersionRange>();
        }

        public Collection<AgentVersionRange> Versions
        {
            get { return versions; }
        }
    }
}
