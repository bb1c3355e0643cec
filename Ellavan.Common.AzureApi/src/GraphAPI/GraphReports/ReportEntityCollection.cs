/*
 * Generic wrapper for one page of an OData-style report response. The "value" array is
 * deserialized into a list of T, and "@odata.context" and "@odata.nextLink" are kept as strings.
 * All three are optional, so a missing key leaves its property null; nextLink is absent on a final
 * page.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports
{
    [DataContract]
    public class ReportEntityCollection<T>
    {
        private string _metadata;
        private List<T> _objects;
        private string _nextLink;

        [DataMember (Name = "@odata.context", IsRequired = false)]
        public string metadata
        {
            get
            {
                return _metadata;
            }
            set {
                _metadata = value;
            }
        }

        /// <summary>
        /// Each element is deserialized as T, so T must itself be a data contract such as
        /// LogonEvent.
        /// </summary>
        [DataMember (Name = "value", IsRequired = false)]
        public List<T> objects
        {
            get
            {
                return _objects;
            }
            set {
                _objects = value;
            }
        }

        [DataMember (Name = "@odata.nextLink", IsRequired = false)]
        public string nextLink
        {
            get
            {
                return _nextLink;
            }
            set {
                _nextLink = value;
            }
        }
    }
}
