/*
 * Loads tracing settings through a fallback chain. It first tries the instance's settings file,
 * then the default settings file, and then built-in defaults from TracingSettingsFactory, so a
 * settings object is always returned.
 */
using Ellavan.Common.Services;

namespace Ellavan.Auditing.Services
{
    public class CommonTracingSettingsManager
    {
        readonly string _settingsPath;
        readonly string _defaultSettingsPath;
        public CommonTracingSettingsManager(string settingsPath, string defaultSettingsPath)
        {
            _settingsPath = settingsPath;
            _defaultSettingsPath = defaultSettingsPath;
        }

        public TracingSettings LoadSettings()
        {
            TracingSettings settings;

            if(TracingSettingsXmlFileStorage.TryLoad(_settingsPath, out settings))
                return settings;

            return LoadCommon();
        }


        /// <summary>
        /// Skips the instance's settings file and starts at the default file.
        /// </summary>
        public TracingSettings LoadCommon()
        {
            TracingSettings settings;
            if(TracingSettingsXmlFileStorage.TryLoad(_defaultSettingsPath, out settings))
                return settings;
            settings = TracingSettingsFactory.CreateDefaultTracingSettings();
            return settings;
        }
    }
}
