using System;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    /// <summary>
    /// A failed admin audit log collection; the cause is the inner exception.
    /// </summary>
    [Serializable]
    public class AdminAuditLogException : Exception
    {
        public AdminAuditLogException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
