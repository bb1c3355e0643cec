/*
 * XML-serializable root for the API connection; the constructor sets an empty connection, so
 * ApiConnection is not null when the Connection element is absent.
 */
using System.Xml.Serialization;

namespace Ellavan.DDC.API
{
    [XmlRoot("DDCApiSettings", Namespace = null, IsNullable = false)]
    public class DataClassificationApiSettings
    {
        public DataClassificationApiSettings()
        {
            ApiConnection = new DataClassificationApiConnection();
        }

        [XmlElement(ElementName = "Connection")]
        public DataClassificationApiConnection ApiConnection { get; set; }
    } // DataClassificationApiSettings
}
