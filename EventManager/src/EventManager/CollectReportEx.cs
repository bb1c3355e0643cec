/*
 * A field-only record with no methods; strings start empty rather than null, and the other fields
 * get defaults at construction.
 */
using System;

namespace EventManager {
    public class CollectReportEx {
        public bool m_bLastEventFound;
        /// <summary>
        /// Starts at -1 rather than 0, so an unchanged instance keeps a nonzero code.
        /// </summary>
        public int m_iErrorCode = -1;
        public string m_strErrorText = string.Empty;
        public string m_strEventFileName = string.Empty;
        public string m_strEventLog = string.Empty;
        public string m_strServer = string.Empty;
        public string m_strWarning = string.Empty;
        /// <summary>
        /// Read once in local time when the instance is created.
        /// </summary>
        public DateTime m_tm = DateTime.Now;
        public OSInfo m_osInfo = new OSInfo();
    }
}
