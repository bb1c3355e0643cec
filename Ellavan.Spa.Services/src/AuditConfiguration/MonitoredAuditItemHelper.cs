// Written from its caller (ConfigurationService.GetObjectItemStatus).
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService
{
    internal static class MonitoredAuditItemHelper
    {
        /// <summary>True when either side (added or removed settings) of the last set-audit call reported an error for the item.</summary>
        public static bool IsContainsError(LastUpdateResult result)
        {
            return result != null && (result.AddedConfiguration.IsContainsError() || result.RemovedConfiguration.IsContainsError());
        }
    }
}
