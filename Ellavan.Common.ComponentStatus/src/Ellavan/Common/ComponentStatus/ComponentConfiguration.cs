/*
 * Describes one dependent component for status aggregation: its identifier, a priority, execution
 * states to suppress and a sub-node name. DependentStatusUpdater uses ComponentId to fetch each
 * component's status.
 */
using System.Collections.Generic;

namespace Ellavan.Common.ComponentStatus
{
    public class ComponentConfiguration
    {
        private string _componentId;
        private int _priority;
        private List<ComponentExecutionState> _supressStatuses;
        private string _componentSubNodeName;

        public ComponentConfiguration()
        {
            // SupressStatuses starts as an empty list so callers can add to it at once, but the
            // public setter can still replace it, including with null.
            SupressStatuses = new List<ComponentExecutionState>();
        }

        public string ComponentId
        {
            get { return _componentId; }
            set { _componentId = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public List<ComponentExecutionState> SupressStatuses
        {
            get { return _supressStatuses; }
            set { _supressStatuses = value; }
        }

        public string ComponentSubNodeName
        {
            get { return _componentSubNodeName; }
            set { _componentSubNodeName = value; }
        }
    }
}
