/*
 * Data contract for the city, state and country of a sign-in, kept as strings and bound to
 * lowercase JSON keys. LogonEvent holds one in its Location property, and any key missing from the
 * JSON leaves that field null.
 */
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports
{
    [DataContract]
    public class Location
    {
        private string _city;
        private string _state;
        private string _country;

        [DataMember(Name = "city")]
        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        [DataMember(Name = "state")] 
        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        [DataMember(Name = "country")]
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
            }
        }
    }
}
