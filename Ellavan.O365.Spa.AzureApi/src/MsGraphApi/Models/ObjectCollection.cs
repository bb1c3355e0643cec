/*
 * Data contract for an OData list page. The "value" array becomes objects, "@odata.context"
 * becomes metadata, and "@odata.nextLink" holds the next page's URL. Every member is optional, so
 * an absent one stays null.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.MsGraphApi.Models
{
    [DataContract]
    public class ObjectCollection<T>
    {
        private string metadataValue;
        private string nextLinkValue;
        private System.Collections.Generic.List<T> items;

        [DataMember(Name = "@odata.context", IsRequired = false)]
        public string metadata { get { return metadataValue; } set { metadataValue = value; } }

        [DataMember(Name = "@odata.nextLink", IsRequired = false)]
        public string nextLink { get { return nextLinkValue; } set { nextLinkValue = value; } }

        [DataMember(Name = "value", IsRequired = false)]
        public System.Collections.Generic.List<T> objects { get { return items; } set { items = value; } }
    }
}
