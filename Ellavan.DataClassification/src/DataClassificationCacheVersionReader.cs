/*
 * Abstract reader and writer for DataClassificationVersion that stores its data in an XML file,
 * built from a template, through XmlFileSettingsReader. Each interface member is implemented
 * explicitly and only forwards to the matching base method. Calls made through
 * IDataClassificationSettingsReader or IDataClassificationSettingsWriter therefore run the same
 * base logic as direct calls. Derived classes supply the file name and template through the
 * protected constructor.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
    public abstract class DataClassificationCacheVersionReader : XmlFileSettingsReader<DataClassificationVersion>, IDataClassificationSettingsReader<DataClassificationVersion>, IDataClassificationSettingsWriter<DataClassificationVersion>
    {

        protected DataClassificationCacheVersionReader(string settingsFileName, string settingsFileTemplate, ILogWriter logWriter)
            : base(settingsFileName, settingsFileTemplate, logWriter)
        {
        }
        bool IDataClassificationSettingsReader<DataClassificationVersion>.TryRead(out DataClassificationVersion value, string path)
        {
            return base.TryRead(out value, path);
        }

        DataClassificationVersion IDataClassificationSettingsReader<DataClassificationVersion>.Read(string checkStoragePath)
        {
            return base.Read(checkStoragePath);
        }

        bool IDataClassificationSettingsReader<DataClassificationVersion>.Exists(string path)
        {
            return base.Exists(path);
        }

        DataClassificationVersion IDataClassificationSettingsReader<DataClassificationVersion>.ReadTemplate()
        {
            return base.ReadTemplate();
        }

        void IDataClassificationSettingsWriter<DataClassificationVersion>.Write(string checkStoragePath, DataClassificationVersion value)
        {
            base.Write(checkStoragePath, value);
        }
    }
}
