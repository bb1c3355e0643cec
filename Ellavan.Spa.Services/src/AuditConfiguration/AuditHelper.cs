// Written from its caller (ConfigurationService.SetAuditConfiguration).
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService
{
    internal static class AuditHelper
    {
        /// <summary>
        /// Carries the times of the last events read (content, security, view) of each site
        /// collection of the stored tree into the same site collection of the incoming tree, so a
        /// configuration set from outside does not make the instance read events again or skip them.
        /// Site collections only in the incoming tree keep their own times.
        /// </summary>
        public static void UpdateLastEventTime(MonitoredConfiguration stored, MonitoredConfiguration incoming)
        {
            if (stored?.Farm == null || incoming?.Farm == null)
                return;
            var storedSites = stored.Farm.ToList().Sites;
            var merger = new CustomPropertyMerger();
            foreach (var pair in incoming.Farm.ToList().Sites)
            {
                if (storedSites.TryGetValue(pair.Key, out var storedSite))
                    merger.Merge(pair.Value, storedSite);
            }
        }
    }
}
