/*
 * Serializable record that pairs a container id with a StateInTimeSession; the session starts as a
 * new instance rather than null.
 */
using System;

namespace Ellavan.ADA.DataRiskCounters
{
    [Serializable]
    public class StateInTimeContainerConfiguration
    {
        private Guid _containerId;
        private StateInTimeSession _state = new StateInTimeSession();

        public Guid ContainerId { get => _containerId; set => _containerId = value; }
        public StateInTimeSession Session { get => _state; set => _state = value; }
    }

}
