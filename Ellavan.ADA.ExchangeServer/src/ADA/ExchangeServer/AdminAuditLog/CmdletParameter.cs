/*
 * One name and value pair of a cmdlet call, serialized as two XML attributes.
 */
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer.AdminAuditLog
{
    public class CmdletParameter
    {
        [XmlAttribute]
        public string Name = string.Empty;

        [XmlAttribute]
        public string Value = string.Empty;

        public CmdletParameter()
        {
        }
    }
}
