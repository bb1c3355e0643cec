/*
 * Base data contract for Exchange objects, carrying only the serialized Identity string.
 */
using System.Xml.Serialization;

namespace Ellavan.ADA.ExchangeServer
{
    [System.Runtime.Serialization.DataContract]
    public abstract class PSExchangeObject
    {
        [System.Runtime.Serialization.DataMember]
        public virtual string Identity { get; set; }
    }
}
