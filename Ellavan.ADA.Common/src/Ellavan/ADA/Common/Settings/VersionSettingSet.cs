/*
 * Groups named settings tables under one version string; each table maps parameter names to string
 * values and is keyed by a settings file name.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Settings
{
    public class VersionSettingSet
    {
        private readonly string version;
        private readonly Dictionary<string, Dictionary<string, string>> settingsContainer;

        public VersionSettingSet(string version)
        {
            this.version = version;
            settingsContainer = new Dictionary<string, Dictionary<string, string>>();
        }

        public string Version => version;

        /// <summary>
        /// A second call with the same name replaces the whole table rather than merging into it.
        /// The dictionary is held by reference, so the caller's later changes show through.
        /// </summary>
        public void AddXmlSettings(string xmlName, Dictionary<string, string> settingsDict)
        {
            if (settingsContainer.ContainsKey(xmlName))
            {
                settingsContainer[xmlName] = settingsDict;
            }
            else
            {
                settingsContainer.Add(xmlName, settingsDict);
            }
        }

        /// <summary>
        /// Returns false when the table or the parameter is missing. Otherwise it compares
        /// ordinally, ignoring case, so a stored "True" matches "true".
        /// </summary>
        public bool TryFindEqualsValue(string xmlName, string paramName, string paramValue)
        {
            if (!settingsContainer.ContainsKey(xmlName))
                return false;

            if (settingsContainer[xmlName].ContainsKey(paramName))
            {
                return settingsContainer[xmlName][paramName].Equals(paramValue, System.StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
    }
}
