/*
 * Holds one overall execution state and description. DependentStatusUpdater gets this from the
 * converter, and CollectionStatusReporter maps and writes it.
 */
namespace Ellavan.Common.ComponentStatus
{
    public class CommonStatus
    {
        private ComponentExecutionState m_state;
        private string m_description;

        public ComponentExecutionState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }
}
