using System;

namespace Ellavan.Common.ComponentStatus
{
    /// <summary>
    /// Per-item status that carries its own item ID on top of the component status fields.
    /// </summary>
    public class ItemStatus : ComponentStatus
    {
        /// <summary>
        /// Gets unique item ID
        /// </summary>
        public Guid ItemId { get; set; }
    }
}
