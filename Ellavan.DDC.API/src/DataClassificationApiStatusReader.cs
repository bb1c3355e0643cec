/*
 * Holds one status object in memory and relies on the XML file settings base class to load and
 * save it. Update only stores the object given. The explicit Read loads from the folder through
 * the base class and does not change the stored status.
 */
using Ellavan.DataClassification;

namespace Ellavan.DDC.API
{
    public abstract class DataClassificationApiStatusReader
        : Ellavan.CommonAPI.Common.XmlFileSettingsReader<DataClassificationApiStatus>,
            IDataClassificationApiStatusReader,
            IDataClassificationApiStatusWriter
    {
        private DataClassificationApiStatus _apiStatus;

        protected DataClassificationApiStatusReader(string settingsFileName, string settingsFileTemplate, Ellavan.CommonAPI.Interfaces.ILogWriter logWriter)
            : base(settingsFileName, settingsFileTemplate, logWriter)
        {
        }

        private DataClassificationApiStatus GetApiStatus()
        {
            return _apiStatus;
        }

        private void SetApiStatus(DataClassificationApiStatus api)
        {
            _apiStatus = api;
        }

        public void Update(DataClassificationApiStatus configuration)
        {
            SetApiStatus(configuration);
        }

        /// <summary>
        /// Writes the status last passed to Update; before any Update call, that status is null.
        /// </summary>
        public void Write(string folderPath)
        {
            Write(folderPath, GetApiStatus());
        }

        DataClassificationApiStatus IDataClassificationApiStatusReader.Read(string folderPath)
        {
            return Read(folderPath);
        }
    }
}
