// Missing from the tree; written from its caller (026's InitializationManager, which compares
// AdSearchSettings.DcLocatorUsage with it) and AdSearchSettings, whose default 1 uses the DC locator.
namespace Ellavan.ADA.Common
{
    /// <summary>Values of AdSearchSettings.DcLocatorUsage.</summary>
    public static class DcLocatorUsage
    {
        /// <summary>Domain controllers are not located: connections go to the names given.</summary>
        public const int Disabled = 0;
    }
}
