/*
 * Data contract holding a latitude and a longitude, both kept as strings and bound to lowercase
 * JSON keys; LogonEvent carries one in GeoCoordinates.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports
{
    [DataContract]
    public class GeoPoint
    {
        private string _latitude;
        private string _longitude;

        [DataMember(Name = "latitude")]
        public string Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        [DataMember(Name = "longitude")]
        public string Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }
    }
}
