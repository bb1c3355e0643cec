/*
 * Serialization contract for a place; the Country property binds to the JSON field
 * countryOrRegion, and coordinates nest as a GeoPoint object.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.MicrosoftGraph.Models
{
    [DataContract]
    public class Location
    {
        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "countryOrRegion")]
        public string Country { get; set; }

        [DataMember(Name = "geoCoordinates")]
        public GeoPoint GeoCoordinates { get; set; }
    }
}
