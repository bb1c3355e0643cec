namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// The values match the codes in Teams events. Unknown, 0, is the default when the value is
    /// missing.
    /// </summary>
    public enum TeamsAddOnType
    {
        /// <summary>
        /// Teams default value when value is missing
        /// </summary>
        Unknown = 0,

        Bot = 1,

        Connector = 2,

        Tab = 3
    }
}
