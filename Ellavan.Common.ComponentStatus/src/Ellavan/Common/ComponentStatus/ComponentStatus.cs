/*
 * Holds one component's reported status: identifier, description, execution state, creation time
 * and a list of service records. Every property is a plain read-write wrapper over its field, so
 * any value, including null for the strings and list, can be assigned.
 */
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Common.ComponentStatus
{
    public class ComponentStatus
    {
        private string m_componentId;
        private string m_description;
        /// <summary>
        /// CreationTime defaults to the UTC moment the object is constructed, not local time,
        /// unless a caller overwrites it.
        /// </summary>
        private DateTime m_creationTime = DateTime.UtcNow;
        private ComponentExecutionState m_state;
        /// <summary>
        /// ServiceRecords starts as an empty list rather than null, so callers can add records
        /// without creating one.
        /// </summary>
        private List<ServiceRecord> m_serviceRecords = new List<ServiceRecord>();

        public ComponentStatus() { }

        public string ComponentId
        {
            get { return m_componentId; }
            set { m_componentId = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public DateTime CreationTime
        {
            get { return m_creationTime; }
            set { m_creationTime = value; }
        }

        public ComponentExecutionState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public List<ServiceRecord> ServiceRecords
        {
            get { return m_serviceRecords; }
            set { m_serviceRecords = value; }
        }
    }
}
