using System;

namespace Ellavan.ADA.PreflightAudit
{
    /// <summary>
    /// Thrown by the preflight handlers when an audit list or audit log setting can't be read or
    /// written; the dispatcher turns it into the error reply.
    /// </summary>
    public class AuditConfigurationException : Exception
    {
        public AuditConfigurationException(string message) : base(message) { }

        public AuditConfigurationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
