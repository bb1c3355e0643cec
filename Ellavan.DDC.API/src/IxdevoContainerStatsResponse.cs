using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// JSON envelope for one container's statistics; the payload is under "data" (written from its
    /// callers: ApiAccessor, the transport's CommandHandler and AuditTreeBuilder).
    /// </summary>
    [DataContract]
    public class IxdevoContainerStatsResponse
    {
        [DataMember(Name = "qsVersion")]
        public string QsVersion { get; set; }

        [DataMember(Name = "requestTime")]
        public string RequestTime { get; set; }

        [DataMember(Name = "duration")]
        public int Duration { get; set; }

        [DataMember(Name = "status")]
        public IxdevoApiStatus Status { get; set; }

        [DataMember(Name = "data")]
        public IxdevoContainerStats ContainerStats { get; set; }
    }

    [DataContract]
    public class IxdevoContainerStats
    {
        [DataMember(Name = "containerTaxonomyCounts")]
        public IxdevoContainerStat[] ContainerTaxonomyCounts { get; set; }

        [DataMember(Name = "containerDetails")]
        public IxdevoContainerDetails ContainerDetails { get; set; }
    }

    [DataContract]
    public class IxdevoContainerStat
    {
        [DataMember(Name = "taxonomyId")]
        public int TaxonomyId { get; set; }

        [DataMember(Name = "count")]
        public int Count { get; set; }
    }

    [DataContract]
    public class IxdevoContainerDetails
    {
        [DataMember(Name = "serverName")]
        public string ServerName { get; set; }

        [DataMember(Name = "databaseId")]
        public int DatabaseId { get; set; }

        [DataMember(Name = "databaseName")]
        public string DatabaseName { get; set; }

        [DataMember(Name = "schemaId")]
        public int SchemaId { get; set; }

        [DataMember(Name = "schemaName")]
        public string SchemaName { get; set; }

        [DataMember(Name = "tableId")]
        public int TableId { get; set; }

        [DataMember(Name = "tableName")]
        public string TableName { get; set; }
    }
}
