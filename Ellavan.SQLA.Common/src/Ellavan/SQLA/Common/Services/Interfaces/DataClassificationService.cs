/*
 * Data contracts that carry data-classification settings over WCF. DataClassificationConfiguration
 * bundles a REST-API flag and three settings groups, each a separate DataMember that may be left
 * null. Every DcReceiverSettings member is nullable, so each can travel as null rather than as a
 * zero or false value.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Ellavan.SQLA.Common.Services.Interfaces
{
    [DataContract]
    public class DataClassificationConfiguration
    {
        [DataMember]
        public bool UseRestApi { get; set; }

        [DataMember]
        public RestApiDcReceiverSettings RestApiDcReceiverSettings { get; set; }
        
        [DataMember]
        public DcReceiverSettings DcReceiverSettings { get; set; }

        [DataMember]
        public ClassificationPatchSettings ClassificationPatchSettings { get; set; }
    }
        
    [DataContract]
    public class DcReceiverSettings
    {
        [DataMember]
        public int? DocumentStoreBatchSize { get; set; }
        [DataMember]
        public int? DocumentRemoveBatchSize { get; set; }
        [DataMember]
        public int? DocumentSearchBatchSize { get; set; }
        [DataMember]
        public double? VacuumRatio { get; set; }
        [DataMember]
        public TimeSpan? EmptySourceReadInterval { get; set; }
        [DataMember]
        public TimeSpan? SourceListUpdateInterval { get; set; }
        [DataMember]
        public TimeSpan? OldDataRetention { get; set; }
        [DataMember]
        public TimeSpan? OldDataDeleteInterval { get; set; }
        [DataMember]
        public int? DocumentReadPageSize { get; set; }
        [DataMember]
        public bool? DbExclusiveLock { get; set; }
        [DataMember]
        public int? DocumentNameIdSource { get; set; }
        [DataMember]
        public double? ConsumeStrategyFactor { get; set; }
        [DataMember]
        public int? ConsumeStatsConcurrency { get; set; }
    }

    /// <summary>
    /// Unlike DcReceiverSettings, these TimeSpans are not nullable, so a timeout that was never
    /// assigned is sent as TimeSpan.Zero rather than null.
    /// </summary>
    [DataContract]
    public class ClassificationPatchSettings
    {
        [DataMember]
        public TimeSpan BatchTimeout { get; set; }
        [DataMember]
        public TimeSpan RetryTimeout { get; set; }
        [DataMember]
        public TimeSpan TotalTimeout { get; set; }

    }

}
