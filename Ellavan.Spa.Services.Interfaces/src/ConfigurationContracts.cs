// Written from its callers (171 ConfigurationService, ConfigurationSynchronizer, the tasks that copy
// the common settings; 172 ConfigurationServiceClient; 147's usage-statistics collector): the data
// that the configuration contract of the instance service carries. Only the members those callers
// read; the audit-item tree it holds stands in AuditItems.cs.
using System.Runtime.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    /// <summary>The audit configuration of the farm as the instance keeps it: its version and the audit-item tree.</summary>
    [DataContract]
    public class AuditConfiguration : Ellavan.Spa.Common.ICloneable<AuditConfiguration>
    {
        /// <summary>The version this build writes.</summary>
        private const int CurrentVersion = 1;

        public AuditConfiguration()
        {
        }

        public AuditConfiguration(int version)
        {
            Version = version;
        }

        /// <summary>A copy (the tree copied too).</summary>
        public AuditConfiguration(AuditConfiguration other)
        {
            if (other == null)
                throw new System.ArgumentNullException(nameof(other));
            Version = other.Version;
            MonitoredConfiguration = other.MonitoredConfiguration?.Clone() ?? new MonitoredConfiguration();
        }

        public static int GetCurrentVersion()
        {
            return CurrentVersion;
        }

        [DataMember] public int Version { get; set; }

        [DataMember] public MonitoredConfiguration MonitoredConfiguration { get; set; } = new MonitoredConfiguration();

        public AuditConfiguration Clone()
        {
            return new AuditConfiguration(this);
        }
    }

    /// <summary>Where and how the instance's reports are delivered.</summary>
    [DataContract]
    public class DeliverySettings
    {
        public DeliverySettings()
        {
        }

        public DeliverySettings(DeliverySettings other)
        {
            if (other == null)
                throw new System.ArgumentNullException(nameof(other));
        }
    }
}
