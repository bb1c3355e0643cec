using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    /// <summary>
    /// Tells which scope items of the plan are new or have another tenant, type or account than at
    /// the last run. The items' settings are kept in the plan's working folder, one line an item.
    /// </summary>
    public class ItemChangedDetector
    {
        internal const string StateFileName = "ScopeItemsState.txt";

        private readonly HashSet<string> changedItems;

        private ItemChangedDetector(HashSet<string> changedItems)
        {
            this.changedItems = changedItems;
        }

        /// <summary>
        /// Compares the plan's scope items with the ones kept from the last run, then keeps the
        /// current ones for the next run.
        /// </summary>
        public static ItemChangedDetector Setup(string mpWorkingFolder, IEnumerable<ScopeItem> scopeItems)
        {
            string stateFile = Path.Combine(mpWorkingFolder, StateFileName);
            Dictionary<string, string> previous = FileUtil.SafeReadTextFile(stateFile, text => text
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .Where(parts => parts.Length == 2)
                    .GroupBy(parts => parts[0]).ToDictionary(g => g.Key, g => g.Last()[1]), complain: false)
                ?? new Dictionary<string, string>();

            var current = scopeItems.ToDictionary(item => item.ItemId, GetItemState);
            var changed = new HashSet<string>(current
                .Where(item => !previous.TryGetValue(item.Key, out string state) || state != item.Value)
                .Select(item => item.Key));
            Logger.Info($"Scope items changed since the last run: {changed.Count} of {current.Count}");

            FileUtil.EnsureFolder(mpWorkingFolder);
            FileUtil.SafeWriteFile(stateFile, string.Join(Environment.NewLine, current.Select(item => item.Key + "=" + item.Value)));
            return new ItemChangedDetector(changed);
        }

        public bool HasChanged(string itemId)
        {
            return changedItems.Contains(itemId);
        }

        private static string GetItemState(ScopeItem item)
        {
            return string.Join("|", item.ItemType, item.Office365Tenant, item.CredentialType,
                item.AccountInfo?.UserName, item.AppAccountInfo?.AppID);
        }
    }
}
