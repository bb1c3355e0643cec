/*
 * Event filter that passes only events that came from one of a fixed set of servers, matched
 * case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletServerFilter : ICmdletFilter
    {
		private readonly List<string> servers = new List<string>();
        public CmdletServerFilter(IEnumerable<string> servers)
        {
            this.servers.AddRange(servers);
        	// Sorting with the same comparer that Predicate's BinarySearch uses is what makes that
        	// lookup valid.
        	this.servers.Sort(StringComparer.OrdinalIgnoreCase);
		}

        public bool Predicate(AALResult._Event aalEvent)
        {
            string server = aalEvent.OriginatingServer;
            // Drops everything from "/o=" onward, so "SRV1 /o=Org" becomes "SRV1" before the
            // lookup.
            int n = server.IndexOf("/o=", StringComparison.OrdinalIgnoreCase);
            if (n >= 0)
                server = server.Substring(0, n).Trim();
			return servers.BinarySearch(server, StringComparer.OrdinalIgnoreCase) >= 0;
        }
    }
}
