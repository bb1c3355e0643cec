namespace Ellavan.Common.AzureApi.Common
{
    /// <summary>
    /// The explicit values keep Microsoft Graph versions apart from the Azure AD Graph ones, so
    /// stored or compared numbers must not be renumbered.
    /// </summary>
    public enum GraphApiVersion
    {
        AzureAdGraphV16,
        AzureAdGraphBeta,
        
        /// <summary>
        /// Starts at 10; inserting members above must not shift these values.
        /// </summary>
        MsGraphBeta = 10,
        MsGraphV1 = 11,

        // Added: a version not set (102's ConnectionFactoryWrapper takes it as Azure AD Graph).
        Undefined = -1
    }
}
