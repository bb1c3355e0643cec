/*
 * Holds one state-in-time status record: when it was set, the command identifier it belongs to,
 * the state value and a description, on top of the inherited configuration.
 */
using System;

namespace Ellavan.O365.AzureAd.StateInTime
{
    /// <summary>
    /// The four fields are plain backing stores; the setters do no validation and no change
    /// tracking.
    /// </summary>
    internal class StateInTimeStateConfiguration : StateInTimeConfiguration
    {
        #region Private members

        private DateTime m_statusDateTime;
        private Guid m_updateCommandIdentificator;
        private StateInTimeState m_status;
        private String m_description;

        #endregion

        #region Public properties

        public DateTime StatusDateTime
        {
            get { return m_statusDateTime; }
            set { m_statusDateTime = value; }
        }

        public Guid UpdateCommandIdentificator
        {
            get { return m_updateCommandIdentificator; }
            set { m_updateCommandIdentificator = value; }
        }

        public StateInTimeState Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public String Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        #endregion
    }
}
