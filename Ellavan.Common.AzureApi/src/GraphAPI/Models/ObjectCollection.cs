/*
 * Generic wrapper for a paged OData list response, holding the metadata URL, the page's items
 * under "value" and the "odata.nextLink" URL.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class ObjectCollection<T> : IObjectCollection<T>
    {
        [DataMember(Name = "odata.metadata", IsRequired = false)]
        public string Metadata { get; set; }

        [DataMember(Name = "value", IsRequired = false)]
        public List<T> Objects { get; set; }

        [DataMember(Name = "odata.nextLink", IsRequired = false)]
        public string NextLink { get; set; }

        public IEnumerable<object> CastedObjects
        {
            // Returns null when Objects is null, otherwise a lazy view typed as object.
            get => Objects?.Select(x => (object) x);
        }
    }
}
