namespace Ellavan.O365.ExchangeOnlineResources
{
    /// <summary>
    /// Missing from the tree; written from its callers (110 MailboxAuditCollector, and the Exchange
    /// Online parts 111, 113 and 114): the Exchange Online collector's names.
    /// </summary>
    public static class CollectorResources
    {
        /// <summary>
        /// The source that the Exchange Online collector's service records carry. Named like the
        /// other O365 audit services (131 "MS Teams Audit Service", 120 "SharePoint Online Audit
        /// Service", the Azure AD resources' "Azure AD Audit Service").
        /// </summary>
        public const string EventSource = "Exchange Online Audit Service";
    }
}
