/*
 * Serialization contract binding the authMethod and authDetail JSON fields to two string
 * properties.
 */
using System.Runtime.Serialization;


namespace Ellavan.Common.MicrosoftGraph.Models
{
    [DataContract]
    public class MfaDetail
    {
        [DataMember(Name = "authMethod")]
        public string AuthMethod { get; set; }

        [DataMember(Name = "authDetail")]
        public string AuthDetail { get; set; }
    }
}
