using System;
using System.Xml.Serialization;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    // ReSharper disable ArrangeThisQualifier

    /// <summary>
    /// The history cached data
    /// </summary>
    public class PolicyHistoryCache
    {
        /// <summary>
        /// These fields are serialized through the public properties below. The XmlElement names
        /// set the stored format, so renaming them breaks existing files.
        /// </summary>
        private Guid _policyId;
        private string _snapshotName;
        private string _previousSnapshotName;
        private GroupPolicyVersion _version;
        /// <summary>
        /// The generation time is kept as a string, so XML stores it as-is without any date
        /// formatting.
        /// </summary>
        private string _generationTime;

        /// <summary>
        /// Gets or sets the policy identifier.
        /// </summary>
        /// <value>
        /// The policy identifier hoding
        /// </value>
        [XmlElement(ElementName = "PolicyId")]
        public Guid PolicyId
        {
            get
            {
                var instance = this;
                return instance._policyId;
            }
            set { _policyId = value; }
        }

        /// <summary>
        /// Gets or sets the name of the snapshot.
        /// </summary>
        /// <value>
        /// The name of the snapshot.
        /// </value>
        [XmlElement(ElementName = "SnapshotName")]
        public string SnapshotName
        {
            get
            {
                var instance = this;
                return instance._snapshotName;
            }
            set { _snapshotName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the previous snapshot.
        /// </summary>
        /// <value>
        /// The name of the previous snapshot.
        /// </value>
        [XmlElement(ElementName = "PreviousSnapshotName")]
        public string PreviousSnapshotName
        {
            get
            {
                var instance = this;
                return instance._previousSnapshotName;
            }
            set { _previousSnapshotName = value; }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [XmlElement(ElementName = "GroupPolicyVersion")]
        public GroupPolicyVersion Version
        {
            get
            {
                var instance = this;
                return instance._version;
            }
            set { _version = value; }
        }

        /// <summary>
        /// Gets or sets the generation time.
        /// </summary>
        /// <value>
        /// The generation time.
        /// </value>
        [XmlElement(ElementName = "GenerationTime")]
        public string GenerationTime
        {
            get
            {
                var instance = this;
                return instance._generationTime;
            }
            set { _generationTime = value; }
        }
    }

    /// <summary>
    /// The policy history cache configuration
    /// </summary>
    /// <seealso cref="PolicyHistoryCache" />
    [XmlRoot("PolicyHistoryCacheConfiguration", Namespace = null, IsNullable = false)]
    public class PolicyHistoryCacheConfiguration
    {
        private System.Collections.Generic.List<PolicyHistoryCache> _policyCache;
        public PolicyHistoryCacheConfiguration()
        {
            // The list is created in the constructor so an empty configuration serializes as an
            // empty PolicyCaches array, and callers can add entries without a null check.
            PolicyCache = new System.Collections.Generic.List<PolicyHistoryCache>();
        }

        /// <summary>
        /// Gets or sets the policies.
        /// </summary>
        /// <value>
        /// The policies.
        /// </value>
        [XmlArrayItem("PolicyHistoryCache")]
        [XmlArray("PolicyCaches")]
        public System.Collections.Generic.List<PolicyHistoryCache> PolicyCache
        {
            get
            {
                var instance = this;
                return instance._policyCache;
            }
            set { _policyCache = value; }
        }
    }
    // ReSharper restore ArrangeThisQualifier
}
