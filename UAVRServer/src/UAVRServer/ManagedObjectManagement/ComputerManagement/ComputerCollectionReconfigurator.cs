/*
 * Compares the current computer definitions with a newly supplied array and exposes the result as
 * NewItems, SameItems and OldItems. New entries with a valid identity are deduplicated by unique
 * id and matched against the current set through CollectionHelper. Entries without a valid
 * identity keep their input order and take part in a second comparison. All the work happens in
 * the constructor; the properties only return what it stored.
 */
using System.Collections.Generic;
using System.Linq;
using UavrServer.lib;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement
{
    public class ComputerCollectionReconfigurator
    {
        private IEnumerable<ComputerDefinition> newItems;
        private IEnumerable<ComputerDefinition> sameItems;
        private IEnumerable<ComputerDefinition> oldItems;

        public ComputerCollectionReconfigurator(IEnumerable<ComputerDefinition> currentState, ComputerDefinition[] newState)
        {
            // Distinct keeps the first definition for each id, ignoring case; Where and Distinct
            // are deferred, so newState is filtered when the helper enumerates them.
            var tmp = newState.Where(x => x.ComputerIdentity.IsValid).Distinct(new ComputerDefinitionUniqEquality());
            var invalidStatePreserveOrder = newState.Where(x => !x.ComputerIdentity.IsValid);

            // The current set uses ComputerDefinition's own equality (name plus source type), so
            // duplicates in it collapse by that rule, not by id.
            CollectionHelper.DetermineStringSetDifference(new HashSet<ComputerDefinition>(currentState), tmp, out var commonToDel, out var same, out var add, new ComputerDefinitionUniqEquality());
            CollectionHelper.DetermineStringSetDifference(new HashSet<ComputerDefinition>(commonToDel), invalidStatePreserveOrder, out var old, out var _oldState, out var _toDel);

            Add(add);
            Same(same);
            Old(old);
        }

        public IEnumerable<ComputerDefinition> NewItems { get => newItems; }

        private void Add(IEnumerable<ComputerDefinition> newItems)
        {
            this.newItems = newItems;
        }

        public IEnumerable<ComputerDefinition> SameItems { get => sameItems; }

        private void Same(IEnumerable<ComputerDefinition> sameItems)
        {
            this.sameItems = sameItems;
        }

        public IEnumerable<ComputerDefinition> OldItems { get => oldItems;  }

        private void Old(IEnumerable<ComputerDefinition> oldItems)
        {
            this.oldItems = oldItems;
        }
    }
}
