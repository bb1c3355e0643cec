/*
 * Stops every container background task manager in a shared map, one at a time, using the same
 * timeout for each. When a manager stops successfully, it is removed from the map, its id is
 * recorded and a success is registered. When a manager fails, the failure is registered and its
 * entry stays in the map. Cancellation is checked before each container and ends the loop by
 * throwing. The stop task runs Stop while holding the container task manager lock, because this
 * code changes the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.Stop
{
    internal class Stopper
    {
        #region Class properties
        public List<Guid> StoppedContainers { get { return _stoppedContainers; } }
        #endregion

        #region Class variables
        private readonly TimeSpan _timeout;
        private readonly CancellationToken _cancellationToken;
        private readonly IStatusRegistrator _statusRegistrator;
        private readonly IDictionary<Guid, IContainerBackgroundTaskManager> _containerTaskMap;
        private readonly List<Guid> _stoppedContainers;
        #endregion

        #region Constructors
        /// <summary>
        /// Chaining to the private constructor creates the stopped-id list before the other fields
        /// are set.
        /// </summary>
        public Stopper(TimeSpan timeout, IDictionary<Guid, IContainerBackgroundTaskManager> containerTaskMap, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken) :
            this()
        {
            _timeout = timeout;
            _cancellationToken = cancellationToken;
            _statusRegistrator = Throw.IfNullElseReturn(statusRegistrator, nameof(statusRegistrator));
            _containerTaskMap = Throw.IfNullElseReturn(containerTaskMap, nameof(containerTaskMap));
        }

        private Stopper()
        {
            _stoppedContainers = new List<Guid>();
        }
        #endregion

        #region Public methods
        public void Stop()
        {
            // The keys are copied with ToList first, because Remove inside the loop would
            // otherwise change the collection being enumerated.
            foreach (var containerId in _containerTaskMap.Keys.ToList())
            {
                // This check is outside the try block, so cancellation stops the loop. Containers
                // already handled stay removed and listed.
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Entries are removed only after Stop returns. If Stop throws, the container
                    // stays in the map and is not listed.
                    _containerTaskMap[containerId].Stop(_timeout);
                    _containerTaskMap.Remove(containerId);
                    _stoppedContainers.Add(containerId);

                    _statusRegistrator.AddContainerSucceeded(TaskContext.Stop, containerId);
                }
                catch (Exception ex)
                {
                    _statusRegistrator.AddContainerFailed(TaskContext.Stop, containerId, ex);
                }
            }
        }
        #endregion
    }
}
