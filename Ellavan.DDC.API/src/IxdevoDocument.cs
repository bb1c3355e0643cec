using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// One classified document (written from its callers: DataClassificationApiDataReader and the
    /// transport's AuditTreeBuilder).
    /// </summary>
    [DataContract]
    public class IxdevoDocument
    {
        [DataMember(Name = "pageId")]
        public int PageId { get; set; }

        [DataMember(Name = "parentPageId")]
        public int ParentPageId { get; set; }

        [DataMember(Name = "pageUrl")]
        public string PageUrl { get; set; }

        [DataMember(Name = "type")]
        public int Type { get; set; }

        [DataMember(Name = "objectId")]
        public string ObjectId { get; set; }

        [DataMember(Name = "sourceId")]
        public int SourceId { get; set; }

        [DataMember(Name = "classificationDate")]
        public string ClassificationDate { get; set; }

        [DataMember(Name = "classifications")]
        public IxdevoClassification[] Classifications { get; set; }
    }

    /// <summary>
    /// A taxonomy that a document is classified under.
    /// </summary>
    [DataContract]
    public class IxdevoClassification
    {
        [DataMember(Name = "taxonomyId")]
        public int TaxonomyId { get; set; }
    }
}
