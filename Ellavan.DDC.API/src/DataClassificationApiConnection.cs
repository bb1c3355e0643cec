/*
 * Holds the host, user name and password as XML elements, the same three values that the
 * ApiAccessor constructor takes.
 */
using System.Xml.Serialization;

namespace Ellavan.DDC.API
{
    public class DataClassificationApiConnection
    {
        [XmlElement(ElementName = "Host")]
        public string Host { get; set; }
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
    }
}
