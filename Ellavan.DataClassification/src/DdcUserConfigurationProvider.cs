/*
 * Reads, and partly writes, the user-level data discovery settings kept in the configuration
 * server. CreateConfiguration gathers the classification SQL connection, the auditor reporting
 * connection, the monitoring plans, the database and product versions and a taxonomy filter flag
 * into one DataDiscoveryUserConfiguration. TryRead and Read both catch Hrx from that build and
 * fall back to empty auditor and classification settings; only TryRead reports success or failure.
 * Write and SetServiceEnableParameter fill an existing node used as a template and store it back
 * in replace mode. Each access asks ConfigServerFactory for the config server again.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;

namespace Ellavan.DataClassification
{
    public class DdcUserConfigurationProvider : IDdcConfigurationProvider<DataDiscoveryUserConfiguration>
    {
        private readonly Guid _supportedDataSourceType;
        private readonly IDdcSupportedMonitoringPlanItemTypes _supportedMonitoringPlanItemTypes;
        private readonly ILogWriter _logWriter;

        public DdcUserConfigurationProvider(Guid supportedDataSourceType,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes, ILogWriter logWriter)
        {
            _supportedDataSourceType = supportedDataSourceType;
            _supportedMonitoringPlanItemTypes = supportedMonitoringPlanItemTypes;
            _logWriter = logWriter;
        }

        private ILogWriter Logger()
        {
            return _logWriter;
        }

        /// <summary>
        /// Only Hrx is caught; any other exception from the build reaches the caller.
        /// </summary>
        public bool TryRead(out DataDiscoveryUserConfiguration configuration)
        {
            try
            {
                configuration = CreateConfiguration();
                return true;
            }
            catch (Hrx ex)
            {
                Logger().TraceInformation("Exception while reading user settings: Message:" + ex.Message);
                configuration = new DataDiscoveryUserConfiguration
                {
                    EllavanAuditorSettings = new EllavanAuditorSettings(),
                    DataClassificationSettings = new DataClassificationSettings()
                };
            }

            return false;
        }

        public DataDiscoveryUserConfiguration Read()
        {
            // Created first so the catch block has an object to fill. When the build throws, the
            // assignment below never happens, and the other properties stay as this constructor
            // left them.
            var configuration = new DataDiscoveryUserConfiguration();
            try
            {
                configuration = CreateConfiguration();
            }
            catch (Hrx ex)
            {
                Logger().TraceInformation("Exception while reading user settings: Message:" + ex.Message);
                configuration.EllavanAuditorSettings = new EllavanAuditorSettings();
                configuration.DataClassificationSettings = new DataClassificationSettings();
            }
            return configuration;
        }

        public void Write(DataDiscoveryUserConfiguration dcs)
        {
            // The current SQL settings node serves as the template; if it cannot be read,
            // ReadNodeByPath supplies a new node for the same path.
            var iacNode = AuditCoreXmlNodeConverter.ConverConnectonToIAcNodeFromTemplate(
                dcs.DataClassificationSettings.Connection,ReadNodeByPath(ConfigStorePaths.DdcSqlSettingsNodePath));
           ReadConfigServer().Store(iacNode, EnumStoreMode.smReplace);
        }

        public void SetServiceEnableParameter(bool enable)
        {
            var iacNode = AuditCoreXmlNodeConverter.ConverEnableServiceToIAcNodeFromTemplate(enable,
                ReadNodeByPath(ConfigStorePaths.DdcSettingsNodePath));
            ReadConfigServer().Store(iacNode, EnumStoreMode.smReplace);
        }

        private DataDiscoveryUserConfiguration CreateConfiguration()
        {
            // Read once and used twice: as the auditor connection and as the connection handed to
            // the monitoring plan mapper.
            var auditorConnection =
                AuditCoreXmlNodeConverter.ConvertToConnection(ReadRetrieveSettingsWithPath(
                    ConfigStorePaths.ReportingSettingsNodePath));
         
            return new DataDiscoveryUserConfiguration
            {
                DataClassificationSettings = new DataClassificationSettings
                {
                    Connection = AuditCoreXmlNodeConverter.ConvertToConnection(
                        ReadRetrieveSettingsWithPath(ConfigStorePaths.DdcSqlSettingsNodePath))
                },
                EllavanAuditorSettings = new EllavanAuditorSettings
                {
                    Connection = auditorConnection, MonitoringPlanConfiguration = CreateMonitoringPlanConfiguration(auditorConnection,AuditCoreXmlNodeConverter.ConvertToMonitoringPlans(RetriveMonitoringPlanNode()))
                },
                DdcMetaInformationSettings = new DdcMetaInformationSettings {DatabaseVersion = ReadDatabaseVersion(), ProductVersion = ReadProductVersion()},
                FilterOutNonsensitiveTaxonomies = ReadFilterOutNonsensitiveTaxonomies()
            };
        }



        private MonitoringPlanConfiguration CreateMonitoringPlanConfiguration(Connection connection,
            MonitoringPlanConfiguration monitoringPlanConfigurationFromDB)
        {
            var converter = new MonitoringPlanConfigurationMapper(connection,_supportedDataSourceType, _supportedMonitoringPlanItemTypes);
            return converter.DisableMonitoringPlans( monitoringPlanConfigurationFromDB);
        }


        private IACNode ReadRetrieveSettingsWithPath(string path)
        {
            return ReadConfigServer().RetrieveByPath(path);
        }

        private IACNode RetriveMonitoringPlanNode()
        {
            return ReadConfigServer().RetrieveByPath(ConfigStorePaths.MonitoringPlansNodePath);
        }

        private IACNode ReadDbVersionNode()
        {
            return ReadConfigServer().RetrieveByPath(ConfigStorePaths.DdcMetaReportingSettingsNodePath);
        }

        private Version ReadDatabaseVersion()
        {
            // The attribute gets ".0" appended before parsing. For example, "3.2" becomes "3.2.0",
            // giving major 3, minor 2 and build 0. System.Version accepts two to four parts, so
            // the attribute can hold one to three.
            return new Version(ReadDbVersionNode().GetAttributeString(ConfigStorePaths.DatabaseVersionAttribute) +
                               ".0");
        }

        private Version ReadProductVersion()
        {
            // Taken from the file version resource of the executing assembly, not from its
            // assembly version.
            return new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
        }

        private bool ReadFilterOutNonsensitiveTaxonomies()
        {
            // The node is disposed after the attribute is read, and true is passed as the second
            // argument to GetAttributeBool.
            using (var dcsSettingsNode = ReadRetrieveSettingsWithPath(ConfigStorePaths.DdcSettingsNodePath))
            {
                return dcsSettingsNode.GetAttributeBool("FilterOutNonsensitiveTaxonomies", true);
            }
        }

        private IACNode ReadNodeByPath(string folderPath)
        {
            try
            {
                return ReadConfigServer().RetrieveByPath(folderPath);
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so the writers still get a node to fill.
                Logger().TraceInformation("Can't retrive node from path: " + folderPath + " exception: " + e.Message);
            }

            // Fallback is a new node created for the path, which becomes the template when the
            // stored node is unavailable.
            return ACNodeFactory.CreateNode(folderPath);
        }

        private IConfigServer ReadConfigServer()
        {
            return ConfigServerFactory.GetInstance();
        }
    }
}
