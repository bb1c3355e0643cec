/*
 * Abstract base that holds the fields shared by audit log events: when the event was generated and
 * written, the operation text and an event id. Properties are plain get/set with no checks. Until
 * they are set, the DateTime values stay default(DateTime) and Id stays Guid.Empty.
 */
using System;


namespace Ellavan.O365.AzureAd.ManagementApi
{
    public abstract class AuditLogEvent
    {
        private DateTime m_TimeGenerated;
        private DateTime m_TimeWritten;
        private string m_Operation;
        private Guid m_Id;


        public DateTime TimeGenerated
        {
            get
            {
                return m_TimeGenerated;
            }
            set
            {
                m_TimeGenerated = value;
            }
        }

        public DateTime TimeWritten
        {
            get
            {
                return m_TimeWritten;
            }
            set
            {
                m_TimeWritten = value;
            }
        }

        public string Operation
        {
            get
            {
                return m_Operation;
            }
            set
            {
                m_Operation = value;
            }
        }

        public Guid Id
        {
            get
            {
                return m_Id;
            }
            set
            {
                m_Id = value;
            }
        }

    }

}
