/*
 * Abstract XML-file reader and writer for SitSessionStatusConfiguration. It exposes the base
 * class's TryRead, Read, Exists, ReadTemplate and Write through explicit implementations of the
 * generic settings reader and writer interfaces.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification
{
   

    public abstract class SitSessionCacheDataReader :XmlFileSettingsReader<SitSessionStatusConfiguration>, IDataClassificationSettingsReader<SitSessionStatusConfiguration>,
        IDataClassificationSettingsWriter<SitSessionStatusConfiguration>
    {

        protected SitSessionCacheDataReader(string settingsFileName, string settingsFileTemplate, ILogWriter logWriter)
            : base(settingsFileName, settingsFileTemplate, logWriter)
        {
        }
        /// <summary>
        /// Being explicit, these members can be called only through the interface types; code
        /// holding the class type reaches the base XmlFileSettingsReader members directly.
        /// </summary>
        bool IDataClassificationSettingsReader<SitSessionStatusConfiguration>.TryRead(out SitSessionStatusConfiguration value, string folderPath)
        {
            return base.TryRead(out value, folderPath);
        }

        SitSessionStatusConfiguration IDataClassificationSettingsReader<SitSessionStatusConfiguration>.Read(string folderPath)
        {
            return base.Read(folderPath);
        }

        bool IDataClassificationSettingsReader<SitSessionStatusConfiguration>.Exists(string folderPath)
        {
            return base.Exists(folderPath);
        }

        SitSessionStatusConfiguration IDataClassificationSettingsReader<SitSessionStatusConfiguration>.ReadTemplate()
        {
            return base.ReadTemplate();
        }

        /// <summary>
        /// Passes the folder and value to the base Write unchanged.
        /// </summary>
        void IDataClassificationSettingsWriter<SitSessionStatusConfiguration>.Write(string folderPath, SitSessionStatusConfiguration value)
        {
            base.Write(folderPath, value);
        }
    }
}
