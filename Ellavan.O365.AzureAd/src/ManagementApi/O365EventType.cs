namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// The kinds of Office 365 events that are told apart here.
    /// </summary>
    public enum O365EventType
    {
        AzureAccountLogon,
        AzureApplicationAuditEvent,

        // Lost from the tree; MaapiAzureAdConverter files an event under one of these by its
        // operation type.
        AzureAccountModification,
        AzureOtherEvents
    }
}
