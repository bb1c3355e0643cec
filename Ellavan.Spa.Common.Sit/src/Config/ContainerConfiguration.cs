/*
 * Describes one container: its id and name, three enable flags, and paired regular and Aic
 * settings for collecting, reporting and timeouts. It also holds database settings, an update
 * interval for classification settings and a per-item configuration map keyed by HostItemKey.
 * Every field is readonly and set once in the constructor. The item map is the only argument that
 * is transformed: the stored value is whatever ToReadOnlyDictionary returns for it. The Extensions
 * class combines the flags into IsStateInTimeEnabled and IsAicEnabled.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.Spa.Common.Sit.Config
{
    internal class ContainerConfiguration
    {
        public string Id => m_Id;

        public string Name => m_Name;

        /// <summary>
        /// Both extension checks require this flag, so false here turns off both derived switches.
        /// </summary>
        public bool IsContainerEnabled => m_IsContainerEnabled;

        /// <summary>
        /// IsStateInTimeEnabled needs this flag, IsContainerEnabled and ReportingSettings.Enabled
        /// all to be true.
        /// </summary>
        public bool SitReportingEnabled => m_SitReportingEnabled;

        /// <summary>
        /// IsAicEnabled needs this flag together with IsContainerEnabled.
        /// </summary>
        public bool AicEnabled => m_AicEnabled;

        public CollectSettings CollectSettings => m_CollectSettings;

        public CollectSettings CollectAicSettings => m_CollectAicSettings;

        public DatabaseSettings DatabaseSettings => m_DatabaseSettings;

        public ContainerTimeouts TimeoutsSettings => m_TimeoutsSettings;

        public AicContainerTimeouts AicTimeoutsSettings => m_AicTimeoutsSettings;

        public ReportingSettings ReportingSettings => m_ReportingSettings;

        public ReportingSettings AicReportingSettings => m_AicReportingSettings;

        public TimeSpan ClassificationSettingsUpdateInterval => m_ClassificationSettingsUpdateInterval;

        public IDictionary<HostItemKey, ItemConfiguration> ItemConfigurationMap => m_ItemConfigurationMap;

        /// <summary>
        /// Several neighbouring parameters share a type (three bools, two CollectSettings, two
        /// ReportingSettings), so a positional swap compiles without error; p_aicTimeoutsSettings
        /// comes after both reporting settings, unlike the property order.
        /// </summary>
        public ContainerConfiguration(string p_id, string p_name, bool p_isContainerEnabled, bool p_sitReportingEnabled, bool p_aicEnabled, CollectSettings p_collectSettings, CollectSettings p_collectAicSettings,
                                      DatabaseSettings p_databaseSettings, ContainerTimeouts p_timeoutsSettings,
                                      ReportingSettings p_reportingSettings, ReportingSettings p_aicReportingSettings, AicContainerTimeouts p_aicTimeoutsSettings, TimeSpan p_classificationSettingsUpdateInterval,
                                      IDictionary<HostItemKey, ItemConfiguration> p_itemConfigurationMap)
        {
            m_Id = p_id;
            m_Name = p_name;
            m_IsContainerEnabled = p_isContainerEnabled;
            m_SitReportingEnabled = p_sitReportingEnabled;
            m_AicEnabled = p_aicEnabled;
            m_CollectSettings = p_collectSettings;
            m_CollectAicSettings = p_collectAicSettings;
            m_DatabaseSettings = p_databaseSettings;
            m_TimeoutsSettings = p_timeoutsSettings;
            m_AicTimeoutsSettings = p_aicTimeoutsSettings;
            m_ReportingSettings = p_reportingSettings;
            m_AicReportingSettings = p_aicReportingSettings;
            m_ClassificationSettingsUpdateInterval = p_classificationSettingsUpdateInterval;
            // No null check precedes this call, so what a null map produces depends on
            // ToReadOnlyDictionary; the result is exposed through the IDictionary interface.
            m_ItemConfigurationMap = p_itemConfigurationMap.ToReadOnlyDictionary();
        }

        private readonly string m_Id;
        private readonly string m_Name;
        private readonly bool m_IsContainerEnabled;
        private readonly bool m_SitReportingEnabled;
        private readonly bool m_AicEnabled;
        private readonly CollectSettings m_CollectSettings;
        private readonly CollectSettings m_CollectAicSettings;
        private readonly DatabaseSettings m_DatabaseSettings;
        private readonly ContainerTimeouts m_TimeoutsSettings;
        private readonly AicContainerTimeouts m_AicTimeoutsSettings;
        private readonly ReportingSettings m_ReportingSettings;
        private readonly ReportingSettings m_AicReportingSettings;
        private readonly TimeSpan m_ClassificationSettingsUpdateInterval;
        private readonly IDictionary<HostItemKey, ItemConfiguration> m_ItemConfigurationMap;
    }
}
