/*
 * Reads the record name mapping settings from the configuration server.
 * TryReadRecordNamesMappingSettings looks the node up by its fixed path. If the node does not
 * exist, it logs and returns false with a null value. Otherwise it turns each child into a mapping
 * through AuditCoreXmlNodeConverter.
 */
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Configuration
{
    public class RecordNamesMappingSettingsReader : IRecordNamesMappingSettingsReader
    {
        private readonly ILogWriter logWriter;

        public RecordNamesMappingSettingsReader(ILogWriter logWriter)
        {
            this.logWriter = logWriter;
        }

        /// <summary>
        /// Fetched on every read rather than cached, so each call asks the factory for the
        /// instance.
        /// </summary>
        private IConfigServer GetIConfigServer()
        {
            return ConfigServerFactory.GetInstance();
        }

        public ILogWriter LogWriter => this.logWriter;

        public bool TryReadRecordNamesMappingSettings(out RecordNamesMapping value)
        {
            value = null;
            if (!TryRead(ConfigStorePaths.IxdevoRecordNameMappingSettingsNodePath, out var templateNode))
            {
                LogWriter.TraceInformation(@"Can't read settings for 'Record name mapping'");
                return false;
            }

            value = AuditCoreXmlNodeConverter.ConvertToRecordNamesMapping(templateNode);

            return true;
        }
        
        private bool TryRead(string path, out IACNode result)
        {
            var iconfigServer = GetIConfigServer();
            result = iconfigServer.RetrieveByPathIfExists(path);
            if (result == null)
            {
                return false;
            }

            return true;
        }

    }
}
