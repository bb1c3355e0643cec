// Added: lost from the tree; written from its callers (AdValidationComponentCreator here, 006's
// executors): the scope's AD collector settings in the short-term archive, kept as
// EventCollectorSettingsManager keeps the event collector's, under the name "AdCollector".
namespace Ellavan.ADA.DirSyncMatcher
{
    public class AdCollectorSettingsManager : Ellavan.ADA.Common.Settings.CollectorSettingsManager<AdCollectorSettings>
    {
        public AdCollectorSettingsManager(string shortTermPath, string scopeName)
            : base(shortTermPath, scopeName, "AdCollector")
        {
        }
    }
}
