/*
 * Abstract XML-file reader for the core configuration. Its OnEndDataLoad override replaces the
 * record names mapping in the matching settings with one read by a separate mapping reader. Its
 * interface members are explicit implementations that call the base reader's TryRead, Read, Exists
 * and ReadTemplate unchanged.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
    public abstract class DataDiscoveryCoreSettingsFileReader : XmlFileSettingsReader<DataDiscoveryCoreConfiguration>,
        IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>
    {
        private readonly IRecordNamesMappingSettingsReader _mappingSettingsReader;

        protected DataDiscoveryCoreSettingsFileReader(IRecordNamesMappingSettingsReader mappingSettingsReader,
            string settingsFileName, string settingsFileTemplate, ILogWriter logWriter) : base(
            settingsFileName, settingsFileTemplate, logWriter)
        {
            _mappingSettingsReader = mappingSettingsReader;
        }

        /// <summary>
        /// Returns the same mapping reader that was passed to the constructor.
        /// </summary>
        public IRecordNamesMappingSettingsReader MappingSettingsReader
        {
            get { return _mappingSettingsReader;}
        }

        protected override void OnEndDataLoad(DataDiscoveryCoreConfiguration value)
        {
            RecordNamesMapping recordNamesMapping;
            // When the mapping cannot be read, the loaded value keeps whatever mapping it already
            // had and no error is raised.
            if (!_mappingSettingsReader.TryReadRecordNamesMappingSettings(out recordNamesMapping))
                return;
            value.MatchingSettings.RecordNamesMapping = recordNamesMapping;
        }

        bool IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>.TryRead(out DataDiscoveryCoreConfiguration value, string folderPath)
        {
            return base.TryRead(out value, folderPath);
        }

        DataDiscoveryCoreConfiguration IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>.Read(string folderPath)
        {
            return base.Read(folderPath);
        }

        bool IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>.Exists(string folderPath)
        {
            return base.Exists(folderPath);
        }

        DataDiscoveryCoreConfiguration IDataClassificationSettingsReader<DataDiscoveryCoreConfiguration>.ReadTemplate()
        {
            return base.ReadTemplate();
        }
    }
}
