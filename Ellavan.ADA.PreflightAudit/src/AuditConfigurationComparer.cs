/*
 * Removes from the first entries of two configurations every pair of settings that agree, so only
 * the differing settings remain; both inputs are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.PreflightAudit
{
    internal class AuditConfigurationComparer
    {
        internal static void Diff(AuditConfiguration newSettings, AuditConfiguration oldSettings, IEnumerable<string> common = null)
        {
            if (!oldSettings.Entries.Any() || !newSettings.Entries.Any())
            {
                return;
            }
            var oldEntry = oldSettings.Entries.First();
            var newEntry = newSettings.Entries.First();
            // Walking both lists backward stops RemoveAt from shifting settings that have not been
            // visited yet.
            for (var oldIndex = oldEntry.Settings.Count - 1; oldIndex >= 0; oldIndex--)
            {
                var setting = oldEntry.Settings[oldIndex];
                // Names in the common list are matched case-sensitively, unlike the pairing below,
                // and those settings stay in both lists.
                if (common != null && common.Any(name => name.Equals(setting.Name)))
                {
                    continue;
                }
                for (var newIndex = newEntry.Settings.Count - 1; newIndex >= 0; newIndex--)
                {
                    var newSetting = newEntry.Settings[newIndex];
                    // A pair matches when the names agree ignoring case and every new value
                    // appears among the old ones, so new values 1 against old values 1 and 2 still
                    // match; each old setting removes at most one new setting.
                    if (
                        setting.Name.Equals(newSetting.Name, StringComparison.OrdinalIgnoreCase)
                        &&
                        !newSetting.Values.Except(setting.Values, StringComparer.OrdinalIgnoreCase).Any()
                        )
                    {
                        oldEntry.Settings.RemoveAt(oldIndex);
                        newEntry.Settings.RemoveAt(newIndex);
                        break;
                    }
                }
            }
        }
    }
}
