/*
 * Holds per-tenant collection state as a data contract that stores each time as an ISO-formatted
 * string and exposes it as DateTime through converting properties. TenantsInfo keeps a
 * string-keyed dictionary of TenantInfo entries plus a default start time. Its copy constructor
 * puts a new TenantInfo for each entry into the copy, so the copy shares no entry objects with the
 * source.
 */
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Core.Configurations
{
    [DataContract]
    public class TenantInfo
    {
        public TenantInfo()
        {
        }

        public TenantInfo(TenantInfo other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            formattedStartAuditRecordTime = other.formattedStartAuditRecordTime;
            formattedLastCollectionTime = other.formattedLastCollectionTime;
        }

        [DataMember(Name = "StartAuditRecordTime")]
        private string formattedStartAuditRecordTime;

        [IgnoreDataMember]
        public DateTime StartAuditRecordTime
        {
            get => TimeUtils.ParseFromIsoFormat(formattedStartAuditRecordTime);
            set => formattedStartAuditRecordTime = value.ToIsoFormat();
        }

        [DataMember(Name = "LastCollectionTime")]
        private string formattedLastCollectionTime;

        [IgnoreDataMember]
        public DateTime? LastCollectionTime
        {
            // A null string stands for a tenant that has not been collected yet, and it stays null
            // in both directions.
            get => formattedLastCollectionTime == null ? default(DateTime?) : TimeUtils.ParseFromIsoFormat(formattedLastCollectionTime);
            set => formattedLastCollectionTime = value.HasValue ? value.Value.ToIsoFormat() : null;
        }
    }

    [DataContract]
    public class TenantsInfo
    {
        public TenantsInfo()
        {
            Init();
        }

        public TenantsInfo(TenantsInfo other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            Init();

            // A source with no stored default start time gets the current UTC time fixed into the
            // copy, while the source itself keeps reporting the current time on each read.
            formattedDefaultStartTime = other.formattedDefaultStartTime ?? DateTime.UtcNow.ToIsoFormat();
            other.items.ForEach(x => items.Add(x.Key, new TenantInfo(x.Value)));
        }

        [DataMember(Name = "Items")]
        private IDictionary<string, TenantInfo> items;

        [IgnoreDataMember]
        public IDictionary<string, TenantInfo> Items => items;

        [DataMember(Name = "DefaultStartTime")]
        private string formattedDefaultStartTime;

        [IgnoreDataMember]
        public DateTime DefaultStartTime
        {
            // With no stored value, each read returns a fresh DateTime.UtcNow, so two reads can
            // differ.
            get => formattedDefaultStartTime == null ? DateTime.UtcNow : TimeUtils.ParseFromIsoFormat(formattedDefaultStartTime);
            set => formattedDefaultStartTime = value.ToIsoFormat();
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext x)
        {
            // DataContractSerializer does not run constructors, so without this a payload with no
            // Items would leave the dictionary null.
            if (items == null) Init();
        }

        private void Init()
        {
            items = new Dictionary<string, TenantInfo>();
        }
    }
}
