/*
 * Data-contract shapes for a page of child entries, each with a page id, a numeric type and a page
 * URL, plus a paging reference for the list.
 */
using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    [DataContract]
    public class IxdevoApiSourcesChildrenList
    {
        [DataMember(Name = "children")]
        public IxdevoApiSourcesChildren[] SourcesChildren { get; set; }

        [DataMember(Name = "pagingReference")]
        public long PagingReference { get; set; }
    }

    [DataContract]
    public class IxdevoApiSourcesChildren
    {
        [DataMember(Name = "pageId")]
        public int PageId { get; set; }

        /// <summary>
        /// Type stays a raw integer; no mapping to named kinds is applied here.
        /// </summary>
        [DataMember(Name = "type")]
        public int Type { get; set; }

        [DataMember(Name = "pageUrl")]
        public string PageUrl { get; set; }
    }
}
