/*
 * Abstract XML-file reader for DataClassificationStatus that exposes the base class's Read and
 * Write only through explicit implementations of the status reader and writer interfaces; the file
 * name, template and log writer go straight to the base constructor.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
    public abstract class DataClassificationStatusReader : XmlFileSettingsReader<DataClassificationStatus>,
        IDataClassificationStatusReader, IDataClassificationStatusWriter
    {

        protected DataClassificationStatusReader(string settingsFileName, string settingsFileTemplate, ILogWriter logWriter)
            : base(settingsFileName, settingsFileTemplate, logWriter)
        {
        }
        DataClassificationStatus IDataClassificationStatusReader.Read(string folderPath)
        {
            return base.Read(folderPath);
        }

        void IDataClassificationStatusWriter.Write(string folderPath, DataClassificationStatus value)
        {
            base.Write(folderPath, value);
        }
    }
}
