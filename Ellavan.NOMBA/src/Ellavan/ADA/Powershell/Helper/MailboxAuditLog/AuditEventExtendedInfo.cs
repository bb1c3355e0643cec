using System;

namespace Ellavan.ADA.Powershell.Helper.MailboxAuditLog
{
    /// <summary>
    /// Result of IdentityParser.Parse. Fields are public and start empty or zero, so a caller can
    /// tell unset values from parsed ones.
    /// </summary>
    public class AuditEventExtendedInfo
    {
        /// <summary>
        /// Mailbox GUID. Only for GUID-type identities
        /// </summary>
        public Guid MailboxGuid = Guid.Empty;

        /// <summary>
        /// Internal GUID of an object. Can be mailbox GUID, recipient GUID or GUID of an administrative role
        /// </summary>
        public Guid internalGuid = Guid.Empty;

        /// <summary>
        /// Internal counter
        /// </summary>
        public Int64 Counter = 0;
    }
}
