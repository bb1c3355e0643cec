using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// Document counts per source and taxonomy (written from its caller, the transport's
    /// CommandHandler and AuditTreeBuilder).
    /// </summary>
    [DataContract]
    public class IxdevoSourceStats
    {
        [DataMember(Name = "sourceStats")]
        public IxdevoSourceStat[] SourceStats { get; set; }
    }

    [DataContract]
    public class IxdevoSourceStat
    {
        [DataMember(Name = "sourceId")]
        public int SourceId { get; set; }

        [DataMember(Name = "taxonomyId")]
        public int TaxonomyId { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }
    }
}
