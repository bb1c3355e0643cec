/*
 * Matches monitoring plan items to file server paths by server name, either exactly or as a parent
 * of the path, ignoring case.
 */
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DDC.FileServersCore;
using System;
using System.Linq;

/// <summary>
/// <see cref="MonitoringPlanItem"/> comparer from FileServers UI.
/// </summary>
internal sealed class PlanItemPathComparer : IMonitoringPlanItemEqualityComparer
{
    public PlanItemPathComparer() { }

    public bool Equals(MonitoringPlanItem p, string m)
    {
        // Server is read from the shared splitter after SplitFolder(m), so this order matters, and
        // concurrent calls on one instance would share that state.
        m_FileServersObjectPathSplitter.SplitFolder(m);
        var serverToReplace = Ellavan.DataClassification.Core.SlashSymbolParser.Prefix();
        var srv = m_FileServersObjectPathSplitter.Server.Replace(serverToReplace, string.Empty);
        return p.Value.Equals(srv, StringComparison.OrdinalIgnoreCase);
    }

    public bool Contains(MonitoringPlanItem p, string m)
    {
        // The trailing backslash means plan item fs01 matches paths under Prefix()+"fs01\" but not
        // paths under a server named fs01b.
        var pathToCompare = $"{Ellavan.DataClassification.Core.SlashSymbolParser.Prefix()}{p.Value}\\";
        return m.StartsWith(pathToCompare, StringComparison.OrdinalIgnoreCase);
    }

    private readonly FileServersObjectPathSplitter m_FileServersObjectPathSplitter = new FileServersObjectPathSplitter();
}
