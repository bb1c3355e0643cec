using System;

namespace Ellavan.Spa.Common.Sit.Task.Container
{
    /// <summary>
    /// Business object to store arguments for the containers task. Contains container ID (aka bed ID)
    /// </summary>
    internal class ContainerTaskArguments : TaskArguments
    {
        /// <summary>
        /// Set only in the constructor, so the container a task works on cannot change after the
        /// arguments are created.
        /// </summary>
        private readonly Guid bed;
        /// <summary>
        /// Constructor with parameters to be stored as properties
        /// </summary>
        /// <param name="containerId">Container ID</param>
        public ContainerTaskArguments(Guid containerId)
        {
            bed = containerId;
        }

        /// <summary>
        /// Container ID property (aka bed ID), readonly
        /// </summary>
        public Guid ContainerId
        {
            get
            {
                // Guid is a value type, so callers get a copy and cannot alter the stored ID.
                return this.bed;
            }
        }
    }
}
