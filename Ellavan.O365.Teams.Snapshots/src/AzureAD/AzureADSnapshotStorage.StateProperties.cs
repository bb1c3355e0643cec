/*
 * Turns parallel key and value lists from a mapping into displayable state properties. Keys that
 * MappingContainer says need not be stored are skipped. Each kept pair gets a dotted full name, a
 * formatted value and a readable name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;

#region

#endregion

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    public partial class AzureADSnapshotStorage: ISnapshotStorage<AzureAdSnapshot>
    {
        /// <summary>
        /// Convert StateProperties from Mapping Container into collection 
        /// of data which can be shown in the app
        /// </summary>
        public static IEnumerable<StateProperty> GetProperties(
            string mapping, IReadOnlyList<string> keys, IReadOnlyList<string> values)
        {
            // The method is an iterator, so this count check runs only when enumeration starts,
            // not when GetProperties is called.
            if (keys.Count != values.Count)
            {
                throw new ArgumentException(
                    $"StateProperties count: {keys.Count} not matching Values (AD.Value) count: {values.Count}");
            }

            for (var i = 0; i < keys.Count; i++)
            {
                var propertyName = keys[i];
                // When this returns false the key is dropped and its value is never formatted.
                if (!MappingContainer.TryFormatPropertyIfItNeedsToBeStored(
                    mapping, propertyName, out var readableName))
                {
                    continue;
                }

                // The full name joins mapping and key with a dot, so mapping "User" and key "Mail"
                // give "User.Mail".
                yield return new StateProperty($"{mapping}.{propertyName}",
                    MappingContainer.FormatValue(mapping, propertyName, values[i]))
                {
                    FriendlyName = readableName
                };
            }
        }
    }
}
