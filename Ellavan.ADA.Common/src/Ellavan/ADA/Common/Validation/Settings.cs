using System.Configuration;

namespace Ellavan.ADA.Common.Validation
{
    /// <summary>
    /// Settings of the validation classes (Settings.Default). The two component names default to the names of
    /// their settings; the message texts are not in the tree and default to empty.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Validation")]
        public string Validation
        {
            get { return (string)this["Validation"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("DailyGPMetadataCollector")]
        public string DailyGPMetadataCollector
        {
            get { return (string)this["DailyGPMetadataCollector"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string TombtoneFixSuggestion
        {
            get { return (string)this["TombtoneFixSuggestion"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string RestartAgentOrFixTittle
        {
            get { return (string)this["RestartAgentOrFixTittle"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string TraceErrorMessagePrefix
        {
            get { return (string)this["TraceErrorMessagePrefix"]; }
        }
    }
}
