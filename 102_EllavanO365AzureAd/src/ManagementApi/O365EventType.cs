namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// The kinds of Office 365 events that are told apart here.
    /// </summary>
    public enum O365EventType
    {
        AzureAccountLogon,
        AzureApplicationAuditEvent
    }
}
