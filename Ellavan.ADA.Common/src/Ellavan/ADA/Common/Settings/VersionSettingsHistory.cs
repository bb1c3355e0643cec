/*
 * Keeps a fixed history of versioned settings tables and answers whether any version holds a given
 * parameter value for a settings file. The constructor fills it with two sets, "7.0" and "8.3",
 * and nothing adds to it afterwards.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Settings
{
    public class VersionSettingsHistory
    {
        private readonly List<VersionSettingSet> settingsHistory;

        public VersionSettingsHistory()
        {
            settingsHistory = new List<VersionSettingSet>();
            InitDefaultHistory();
        }

        /// <summary>
        /// Table keys come from the enum's ToString, so lookups must pass the same CollectorType
        /// names. The "7.0" set gets three tables and the "8.3" set two, and no file name appears
        /// in both.
        /// </summary>
        private void InitDefaultHistory()
        {
            VersionSettingSet defaultInheritanceOption = new VersionSettingSet("7.0");
            CollectorType settingFile = CollectorType.ActiveDirectoryAttributesXml;
            defaultInheritanceOption.AddXmlSettings(settingFile.ToString(), AttributeNameTables.CreateDefaultAttributeMap());
            settingFile = CollectorType.ActiveDirectorySchemaExtendedAttributesXml;
            defaultInheritanceOption.AddXmlSettings(settingFile.ToString(), AttributeNameTables.CreateLegacyAttributeMap());
            settingFile = CollectorType.GpCollectorSettings;
            defaultInheritanceOption.AddXmlSettings(settingFile.ToString(), AttributeNameTables.CreateCompactAttributeMap());

            VersionSettingSet secondInheritanceOption = new VersionSettingSet("8.3");
            settingFile = CollectorType.AdCollectorSettings;
            secondInheritanceOption.AddXmlSettings(settingFile.ToString(), AttributeNameTables.CreateExtendedAttributeMap());
            settingFile = CollectorType.EventCollectorCollectorSettings;
            secondInheritanceOption.AddXmlSettings(settingFile.ToString(), AttributeNameTables.CreateTypeMappingMap());

            settingsHistory.Add(defaultInheritanceOption);
            settingsHistory.Add(secondInheritanceOption);
        }

        /// <summary>
        /// Sets are tried in descending order of their version strings, so "8.3" comes before
        /// "7.0". Because any match returns true, the order only decides which set answers first,
        /// not the result.
        /// </summary>
        public bool TryFindEqualsValue(string xmlName, string paramName, string paramValue)
        {
            foreach (var optionSet in settingsHistory.OrderByDescending(a => a.Version))
            {
                if (optionSet.TryFindEqualsValue(xmlName, paramName, paramValue))
                    return true;
            }

            return false;
        }
    }
}
