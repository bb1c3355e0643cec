using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Common.SitLib.Management.Configuration
{
    public class StateInTimeCommandConfiguration : StateInTimeConfiguration
    {
        private Guid _updateCommandGuid;
        private string _commandName;

        /// <summary>
        /// Gets or sets a command's identificator (GUID) for the State-in-Time History update task.
        /// </summary>
        public Guid UpdateCommandIdentificator
        {
            get { return _updateCommandGuid; }
            set { _updateCommandGuid = value; }
        }

        /// <summary>
        /// Get or sets a name of the command defined by a user interface.
        /// </summary>
        public string CommandName
        {
            get { return _commandName; }
            set { _commandName = value; }
        }

        /// <summary>
        /// Tries to retrieve a container's identificator.
        /// </summary>
        /// <param name="containerId">A container's identificator, returns GUID.Empty in case operation returns false.</param>
        /// <returns>Returns true if operation has been completed successfully, false otherwise.</returns>
        public bool TryGetContainerId(out Guid containerId)
        {
            var containerIdentificators = new HashSet<Guid>();
            containerId = Guid.Empty;
            foreach (var container in this.LongTermContainers)
            {
                containerIdentificators.Add(container.ContainerGuid);
            }

            foreach (var container in this.DatabaseContainers)
            {
                containerIdentificators.Add(container.ContainerGuid);
            }

            if (containerIdentificators.Count == 1)
            {
                containerId = containerIdentificators.First();
            }

            return containerIdentificators.Count == 1;
        }
    }
}
