namespace Ellavan.O365.CloudServices.DataCollectionSettings
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's workflow managers, 111, 114): the
    /// Exchange Online collector's settings for one tenant, of which only the audit log
    /// collection type is read.
    /// </summary>
    public class ExchangeOnlineCollectorSettings
    {
        public AuditLogDataCollectionType AuditLogDataCollectionType { get; set; }
    }
}
