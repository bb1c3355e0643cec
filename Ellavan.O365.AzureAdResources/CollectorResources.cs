namespace Ellavan.O365.AzureAdResources
{
    /// <summary>
    /// Missing from the tree; written from its callers (105 AzureStateInTimeServiceClient, and the
    /// Azure AD parts 101 and 102): the Azure AD collector's names.
    /// </summary>
    public static class CollectorResources
    {
        /// <summary>
        /// The source that the Azure AD collector's service records carry; its event log source.
        /// Named like the other O365 audit services (131 "MS Teams Audit Service", 120
        /// "SharePoint Online Audit Service").
        /// </summary>
        public const string EventSource = "Azure AD Audit Service";
    }
}
