/*
 * Builds the stored properties for one row of an entity. Each column that the mapping container
 * says must be kept becomes a StateProperty with a formatted value and a friendly name, and the
 * other columns are skipped.
 */
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    public partial class AzureADSnapshotStorage : ISnapshotStorage<AzureAdSnapshot>
    {
        private IEnumerable<StateProperty> GetProperties(string entityTypeName, IReadOnlyList<string> columnNames, IReadOnlyList<object> columnValues)
        {
            // Because the method is an iterator, this check runs when enumeration starts, not when
            // the method is called.
            if (columnNames.Count != columnValues.Count)
            {
                throw new System.ArgumentException($"Amount of columnNames ({columnNames.Count}) must be equal to amount of columnValues ({columnValues.Count})");
            }
            for (var counter = 0; counter < columnNames.Count; counter++)
            {
                var columnName = columnNames[counter];

                if (!MappingContainer.TryFormatPropertyIfItNeedsToBeStored(entityTypeName, columnName,
                    out var columnFriendlyName)) continue;

                // The key joins the type and the column, so entity Team with column Email gives
                // "Team.Email".
                yield return new StateProperty($"{entityTypeName}.{columnName}",
                    MappingContainer.FormatValue(entityTypeName, columnName, columnValues[counter]))
                { FriendlyName = columnFriendlyName };
            }
        }
    }
}
