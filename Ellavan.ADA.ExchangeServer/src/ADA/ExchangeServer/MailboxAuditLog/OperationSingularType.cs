namespace Ellavan.ADA.ExchangeServer.MailboxAuditLog
{
    using System;

    /// <summary>
    /// Describes recognized action types according to Microsoft Exchange documentation
    /// </summary>
    [Serializable]
    public enum OperationSingularType
    {
        /// <summary>
        /// Zero is the default for an unset field and means no recognized operation.
        /// </summary>
        NotDefined = 0,
        Copy = 1,
        Move = 2
    }
}
