/*
 * Holds the two results of one status calculation: a level for each container key and a level for
 * each item key.
 */
namespace Ellavan.Common.Sit.Status.Calculator
{
    using System.Collections.Generic;
    using Ellavan.Common.Sit.Keys;

    /// <summary>
    /// Contains the current SiT/SiS status state.
    /// </summary>
    public class StatusState
    {
        public StatusState(
            IDictionary<ContainerKey, StatusLevel> containersStatusesLevels,
            IDictionary<ItemKey, StatusLevel> itemsStatusesLevels)
        {
            // The dictionaries are stored as passed, with no null checks or copying, so later
            // changes made through the same dictionary references show through these properties.
            this.ContainersStatusesLevels = containersStatusesLevels;
            this.ItemsStatusesLevels = itemsStatusesLevels;
        }

        public IDictionary<ContainerKey, StatusLevel> ContainersStatusesLevels { get; }

        public IDictionary<ItemKey, StatusLevel> ItemsStatusesLevels { get; }
    }
}
