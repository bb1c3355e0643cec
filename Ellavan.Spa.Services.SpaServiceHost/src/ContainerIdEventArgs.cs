using System;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    /// <summary>
    /// Represents event arguments which can be passed to events that uses containerId.
    /// </summary>
    public class ContainerIdEventArgs : EventArgs
    {
        private readonly Guid containerId;

        /// <summary>
        /// Unlike CommandEventArgs, the constructor rejects nothing: Guid.Empty is stored as given.
        /// </summary>
        public ContainerIdEventArgs(Guid containerId)
        {
            this.containerId = containerId;
        }

        /// <summary>
        /// Returns container id.
        /// </summary>
        public Guid ContainerId
        {
            get
            {
                return this.containerId;
            }
        }
    }
}
