namespace Ellavan.O365.Teams.Collector
{
    /// <summary>
    /// The collectors' own names (used in their log names).
    /// </summary>
    internal static class StringResources
    {
        internal const string EllavanTeamsDiscoveryCollectorName = "AzureADSITCollector";
    }
}
