namespace Ellavan.Common.DatabaseServices.StateInTime
{
    using System;
    
    /// <summary>
    /// Represents common metadata, which can be used to query any configuration and check or use StateInTime data inside.
    /// </summary>
    public class StateInTimeMetadata
    {
        private string containerName;
        private Guid containerId;
        /// <summary>
        /// This identifies the product in the same way as the productId that
        /// StateInTimeDatabaseManager passes to every manager call.
        /// </summary>
        private int productId;

        /// <summary>
        /// Gets or sets the container name.
        /// </summary>
        public string ContainerName
        {
            get { return this.containerName; }
            set { this.containerName = value; }
        }

        /// <summary>
        /// Gets or sets the container identifier.
        /// </summary>
        public Guid ContainerId
        {
            get { return this.containerId; }
            set { this.containerId = value; }
        }

        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        public int ProductId
        {
            get { return this.productId; }
            set { this.productId = value; }
        }
    }
}
