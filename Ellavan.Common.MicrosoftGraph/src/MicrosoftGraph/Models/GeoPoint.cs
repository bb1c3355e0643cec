/*
 * Serialization contract for a coordinate; altitude, latitude and longitude are held as strings,
 * so any numeric use needs parsing first.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.Models
{
    [DataContract]
    public class GeoPoint
    {
        [DataMember(Name = "altitude")]
        public string Altitude { get; set; }

        [DataMember(Name = "latitude")]
        public string Latitude { get; set; }

        [DataMember(Name = "longitude")]
        public string Longitude { get; set; }
    }
}
