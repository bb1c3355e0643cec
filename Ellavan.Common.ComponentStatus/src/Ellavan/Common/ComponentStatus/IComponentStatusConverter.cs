using System.Collections.Generic;

using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.Common.ComponentStatus
{
    /// <summary>
    /// Turns a subsystem's container statuses into one overall status, returning the item statuses
    /// separately through the out parameter.
    /// </summary>
    public interface IComponentStatusConverter
    {
        /// <summary>
        /// Performs statuses conversion (filtering and aggregation)
        /// </summary>
        /// <param name="statuses">Metatype statuses to convert</param>
        /// <param name="configuration"><see cref="StatusForwardingOptions"/> for current subsystem</param>
        /// <param name="itemStatuses"><p>Item statuses</p></param>
        /// <returns>Converted value corresponding to the specified status Metatype</returns>
        CommonStatus Convert(IEnumerable<ContainerComponentStatus> statuses, 
            SubsystemStatusConfiguration configuration, out List<ItemStatus> itemStatuses);
    }
}
