/*
 * Immutable pair of an event log name and a source name.
 */
namespace Ellavan.Spa.Common.Core
{
    public class EventLogInfo
    {
        private readonly string m_log_name;

        private readonly string m_source;

        /// <summary>
        /// Both values are stored as given, with no null or empty checks.
        /// </summary>
        public EventLogInfo(string logName, string source)
        {
            this.m_log_name = logName;
            this.m_source = source;
        }

        public string LogName
        {
            get { return m_log_name; }
        }

        public string Source
        {
            get { return m_source; }
        }
    }
}
