/*
 * Carries a TCP endpoint's port, dynamic-port flag and IP address as settable properties on top of
 * what EndPoint holds.
 */
using Ellavan.SQLA.Sit.ObjectModel;

namespace Ellavan.SQLA.Sit.ObjectModel
{
    public class TcpEndPoint : EndPoint
    {
        private int m_port;
        /// <summary>
        /// Any int is stored unchecked, including zero or negative values.
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }
        private bool m_isDynamicPort;
        /// <summary>
        /// The flag is set independently of Port; nothing here ties the two together.
        /// </summary>
        public bool IsDynamicPort
        {
            get
            {
                return m_isDynamicPort;
            }
            set
            {
                m_isDynamicPort = value;
            }
        }
        private string m_ipAddress;
        /// <summary>
        /// Kept as a plain string with no parsing, so null or empty is accepted.
        /// </summary>
        public string IpAddress
        {
            get
            {
                return m_ipAddress;
            }
            set
            {
                m_ipAddress = value;
            }
        }
    }
}
