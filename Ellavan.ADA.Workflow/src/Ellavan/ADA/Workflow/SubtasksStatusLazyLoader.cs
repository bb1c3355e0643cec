/*
 * Loads each named subtask's status once and caches the result. The first LoadStatuses call builds
 * a status folder path from _containerId and _asId. It then reads each task's container component
 * status from that folder and keeps the first scope status found per name. Later calls return the
 * same dictionary without reading again. A name with no scope status is traced and left out, so
 * the dictionary can hold fewer entries than there are names.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Repository;
using Ellavan.Common.ComponentStatus;

namespace Ellavan.ADA.Workflow
{
    /// <summary>
    /// Lazy loader for container components statusses
    /// </summary>
    public class SubtasksStatusLazyLoader : ISubtasksStatusLoader
    {
        /// <summary>
        /// The names are copied when the loader is built, so later changes to the caller's sequence
        /// do not affect loading.
        /// </summary>
        private readonly List<string> _tasksNames = new List<string>();
        private readonly ScopeCommonSettings _itemSettings;
        private readonly System.Guid _containerId;
        private readonly System.Guid _asId;
        private Dictionary<string, ItemStatus> _statuses;
        public SubtasksStatusLazyLoader(ScopeCommonSettings itemSettings, System.Guid containerId, System.Guid asId,
            IEnumerable<string> tasksNames)
        {
            _itemSettings = itemSettings;
            _containerId = containerId;
            _asId = asId;
            _tasksNames.AddRange(tasksNames);
        }
        public Dictionary<string, ItemStatus> LoadStatuses()
        {
            // A null value means the statuses are not loaded yet. The dictionary is assigned
            // before the loop, so an exception in the middle of the loop leaves a partial cache,
            // which later calls return as it is.
            if (_statuses == null)
            {
                _statuses = new Dictionary<string, ItemStatus>();

                string statusesFolder = RepositoryHelper.ConstructStatusDirectoryPath(_containerId, _asId);
                DirectoryComponentStatusReader statusReader =
                    new DirectoryComponentStatusReader(_containerId, new List<ScopeCommonSettings> {_itemSettings}, statusesFolder);
                foreach (string componentName in _tasksNames)
                {
                    // A repeated name is read only once if it already has a status. For example,
                    // when A has a status, the names [A, B, A] lead to two reads.
                    if (_statuses.ContainsKey(componentName))
                    {
                        continue;
                    }
                    ContainerComponentStatus itemStatus = statusReader.GetStatus(componentName);
                    if (CollectionChecks.ListHasItems(itemStatus.ScopeStatuses))
                    {
                        // Only the first scope status is kept. The reader is built with a single
                        // scope settings object.
                        ItemStatus status = itemStatus.ScopeStatuses[0];
                        _statuses[componentName] = status;
                    }
                    else
                    {
                        Trace.TraceInformation("No statuses for component {0}", componentName);
                    }
                }
            }
            // The same dictionary instance is returned every time, so a change one caller makes is
            // seen by later callers.
            return _statuses;
        }
    }
}
