/*
 * Holds the settings for an Ixdevo connection, whose only value is the audited system id kept as a
 * string fixed at construction.
 */
using System;

namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
    public class IxdevoConnection
    {
        public IxdevoConnection(IxdevoConnectionSettings st)
        {
            Settings = st;
        }

        public IxdevoConnectionSettings Settings;
    }

    public class IxdevoConnectionSettings
    {
        public IxdevoConnectionSettings(Guid auditedSystemId)
        {
            // Format "D" gives hyphenated hex groups without braces, and uppercasing makes the
            // same Guid always yield the same string.
            m_auditedSystemId = auditedSystemId.ToString("D").ToUpperInvariant();
        }

        public string AuditedSystemId
        {
            get { return m_auditedSystemId; }
        }

        private readonly string m_auditedSystemId ;
    }
}
