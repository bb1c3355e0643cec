/*
 * Holds the stored task state of the snapshot manager together with the UTC time it was last set,
 * as a data contract for the status storage.
 */
using System.Runtime.Serialization;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager
{
    [DataContract]
    public class SitInstanceManagerStatus
    {
        private InstanceTaskStates m_state;

        private System.DateTime m_updateTime;

        /// <summary>
        /// With no data, the state is Idle and the update time is DateTime.MinValue; the status
        /// provider uses this when storage returns null.
        /// </summary>
        public SitInstanceManagerStatus()
        {
            State = InstanceTaskStates.Idle;
            UpdateTime = System.DateTime.MinValue;
        }

        public SitInstanceManagerStatus(InstanceTaskStates state, System.DateTime updateTime)
        {
            State = state;
            UpdateTime = updateTime;
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public InstanceTaskStates State
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute]
        public System.DateTime UpdateTime
        {
            get
            {
                return m_updateTime;
            }
            set
            {
                m_updateTime = value;
            }
        }

        public override string ToString()
        {
            // Produces for example "State: Completed UpdateTime: ..." for the provider's log
            // lines.
            return string.Format("State: " + State + " UpdateTime: " + UpdateTime);
        }
    }
}
