/*
 * Specializes the generic collector settings manager for the "EventCollector" name, and adds a
 * save that writes settings for a chosen scope under the short-term path.
 */
using System.IO;
namespace Ellavan.ADA.Common.Settings
{
    public class EventCollectorSettingsManager : CollectorSettingsManager<EventCollectorSettings>
    {
        private readonly string shortTermPath;

        public EventCollectorSettingsManager(string shortTermPath, string scopeName)
            : base(shortTermPath, scopeName, "EventCollector")
        {
            this.shortTermPath = shortTermPath;
        }

        /// <summary>
        /// The file name joins the prefix and the scope, so scope "Main" gives
        /// "EventCollectorMain.xml" inside shortTermPath. This scope can differ from the one given
        /// to the constructor.
        /// </summary>
        public void SaveEventCollectorSettings(string scopeName, EventCollectorSettings settings)
        {
            string filePath = Path.Combine(shortTermPath,
                                            "EventCollector" + scopeName + ".xml");
            FileObjectStore<EventCollectorSettings> storage = new FileObjectStore<EventCollectorSettings>(filePath, InstanceId);
            storage.Save(settings);
        }
    }
}
