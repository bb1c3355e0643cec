// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (177): usage
// statistics of the VMA lists (the omit and include list files of the collector folder), kept in
// the configuration store at \Vma\UsageStatistics for the product's statistics sender.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common.UsageStatistics
{
    public sealed class VmaListsUsageStatistics
    {
        private const string StateFileName = "ListsUsageStatistics.state";

        /// <summary>List file name → whether it changed since the last check.</summary>
        public IDictionary<string, bool> Lists { get; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Compares the write times of the *.txt list files in the folder with those the last check
        /// kept beside them (ListsUsageStatistics.state), then keeps the new ones.
        /// </summary>
        public VmaListsUsageStatistics CheckResourceFilesChange(string collectorOwnPath)
        {
            string statePath = Path.Combine(collectorOwnPath, StateFileName);
            var known = File.Exists(statePath)
                ? File.ReadAllLines(statePath).Select(l => l.Split('|')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var current = Directory.Exists(collectorOwnPath)
                ? Directory.GetFiles(collectorOwnPath, "*.txt").ToDictionary(Path.GetFileName, f => File.GetLastWriteTimeUtc(f).Ticks.ToString(), StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>();

            foreach (var file in current)
                Lists[file.Key] = !known.TryGetValue(file.Key, out var ticks) || ticks != file.Value;

            if (Directory.Exists(collectorOwnPath))
                File.WriteAllLines(statePath, current.Select(p => p.Key + "|" + p.Value));
            return this;
        }
    }

    public static class UsageStatisticsSender
    {
        public const string StatisticsPath = CollectorConfigStorePaths.ConfigurationRoot + @"\UsageStatistics";

        /// <summary>Stores the counts of lists and of changed lists with the time of sending.</summary>
        public static void Send(VmaListsUsageStatistics statistics, string managedObjectName, string scopeItemName)
        {
            var node = ACNodeFactory.CreateNode("UsageStatistics");
            node.Path = StatisticsPath;
            node.SetAttribute("Time", DateTime.UtcNow.ToString("o"));
            node.SetAttribute("ListCount", statistics.Lists.Count);
            node.SetAttribute("ChangedListCount", statistics.Lists.Count(p => p.Value));
            if (!string.IsNullOrEmpty(managedObjectName))
                node.SetAttribute("ManagedObjectName", managedObjectName);
            if (!string.IsNullOrEmpty(scopeItemName))
                node.SetAttribute("ScopeItemName", scopeItemName);
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.CreateAll);
            Trace.TraceInformation($"Usage statistics sent: {statistics.Lists.Count} lists");
        }
    }
}
