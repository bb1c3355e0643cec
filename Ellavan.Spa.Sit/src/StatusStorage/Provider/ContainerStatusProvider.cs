namespace Ellavan.Spa.Sit.StatusStorage.Provider
{
    using System;
    using System.Linq;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Provider;
    using Ellavan.Spa.Common.Sit.StatusStorage;
    using Ellavan.Spa.Common.Sit.StatusStorage.Entity;

    /// <summary>
    /// Container last level status access.
    /// </summary>
    internal class ContainerStatusProvider : IContextProvider<string, LogEventLevel>
    {
        private readonly IProvider<CommonStatus> storage;

        /// <summary>
        /// Initializes a new instance of the Ellavan.Spa.Sit.StatusStorage.Provider.ContainerStatusProvider class
        /// with necessary services.
        /// </summary>
        /// <param name="storage">Container's status storage provider.</param>
        public ContainerStatusProvider(IProvider<CommonStatus> storage)
        {
            this.storage = Throw.IfNullElseReturn(storage, nameof(storage));
        }

        /// <summary>
        /// Gets worst status value for container you provided.
        /// </summary>
        /// <param name="containerName">Container name to filter items by.</param>
        /// <returns>Worst status value for container you provided.</returns>
        public LogEventLevel Get(string containerName)
        {
            var status = this.storage.Get();

            // An unknown container reports the lowest severity instead of failing; the name match
            // uses Equals, so it is case-sensitive.
            if (status == null || !status.ContainerStatuses.Any(x => x.Key.Equals(containerName)))
            {
                return LogEventLevel.Verbose;
            }

            // The run-wide level is merged into the container level, so a failing collection
            // raises every known container, even one whose own level is low.
            var commonLevel = StatusStorageHelper.GetCommonLevel(status);
            var containerLevel = StatusStorageHelper.GetContainerLevel(status, containerName);
            return StatusStorageHelper.Convert(StatusStorageHelper.AggregateStatuses(commonLevel, containerLevel));
        }
    }
}
