// Added: lost from the tree; written from its caller (AdAnalyzerEventStatisticManager): a domain
// controller passes unless the agent settings file (AgentIniFile, as DomainEventLogCollector2 reads
// it) tells to skip it; a rejected name is traced.
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.AgentsHelper;

namespace Ellavan.ADA.DirSyncMatcher
{
    internal class AgentIniDomainControllerFilter
    {
        public bool Filter(string domainControllerName)
        {
            // Only the skip option is read; the agent-use default plays no part in it.
            if (AgentIniFile.GetAgentSetting(domainControllerName, true).SkipOption == SkipOption.None)
                return true;
            Trace.TraceInformation("The agent settings skip the domain controller " + domainControllerName);
            return false;
        }
    }
}
