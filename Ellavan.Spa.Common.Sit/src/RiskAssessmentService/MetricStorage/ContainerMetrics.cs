/*
 * Holds one container's risk results, keyed by snapshot, as a data contract that also records
 * whether the results were uploaded and when they were collected. Item results are kept as a list
 * of serializable key/value pairs rather than a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage
{
    [DataContract]
    class ContainerMetrics
    {
        private IList<SerializableKeyValuePair<SnapshotKey, RiskResultSet>> itemMetrics;

        /// <summary>
        /// Chains to the parameterless constructor so the defaults are set before the id is
        /// assigned.
        /// </summary>
        public ContainerMetrics(Guid id) : this()
        {
            ContainerId = id;
        }

        public ContainerMetrics()
        {
            IsUploaded = false;
            ItemMetrics = new List<SerializableKeyValuePair<SnapshotKey, RiskResultSet>>();
            CollectionTime = DateTime.MinValue;
        }

        public ContainerMetrics(Guid id, IDictionary<SnapshotKey, RiskResultSet> metrics, RiskResultSet containerResult)
        {
            ContainerId = id;
            IsUploaded = false;
            // Copies each entry into a pair in the dictionary's enumeration order; a null
            // dictionary makes Select throw.
            ItemMetrics = metrics.Select(kvp => new SerializableKeyValuePair<SnapshotKey, RiskResultSet>(kvp.Key, kvp.Value)).ToList();
        }

        [DataMember]
        public IList<SerializableKeyValuePair<SnapshotKey, RiskResultSet>> ItemMetrics
        {
            // While the field is null, each read returns a new empty list that is not stored, so
            // items added to it are not kept.
            get { return itemMetrics ?? new List<SerializableKeyValuePair<SnapshotKey, RiskResultSet>>(); }
            set { itemMetrics = value; }
        }

        [DataMember]
        public bool IsUploaded { get; set; }

        [DataMember]
        public Guid ContainerId { get; set; }

        [DataMember]
        public DateTime CollectionTime { get; set; }
    }
}
