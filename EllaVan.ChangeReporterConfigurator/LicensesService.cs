// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its callers (031).
// Node and attribute names are the ones the product's writers use: \LicenseCounters and
// \LicenseUsage (131 ConfigServerConstants), usage counters per audited system and managed object
// (011 LicenseUsageManager).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using EllaVan.CommonHelper;

namespace EllaVan.ChangeReporterConfigurator
{
    public sealed class LicensesService
    {
        internal const string LicenseCountersRoot = @"\LicenseCounters";
        internal const string LicenseUsageRoot = @"\LicenseUsage";
        internal const string CompanyNameAttr = "CompanyName";
        internal const string DataSourceAttr = "DataSource";
        internal const string ExpirationDateAttr = "ExpirationDate";
        internal const string LicenseCountAttr = "LicenseCount";
        internal const string MaintenanceExpirationDateAttr = "MaintenanceExpirationDate";
        internal const string TypeAttr = "Type";
        internal const string IssuedAtAttr = "IssuedAt";
        internal const string CounterNameAttr = "CounterName";
        internal const string UsedLicenseCountAttr = "UsedLicenseCount";
        internal const string ExcludedLicenseCountAttr = "ExcludedLicenseCount";

        private readonly IConfigServer configServer;

        public LicensesService(IConfigServer configServer)
        {
            this.configServer = configServer ?? throw new ArgumentNullException(nameof(configServer));
        }

        /// <summary>
        /// One entry per licence counter node; none when the store holds no licence counters. The
        /// counter node's name is the counter name, its DataSource the audited system.
        /// </summary>
        public IEnumerable<LicenseInfo> ReadLicenseCounterStore()
        {
            var root = configServer.RetrieveByPathIfExists(LicenseCountersRoot);
            if (root == null)
                return Array.Empty<LicenseInfo>();
            return root.Children.Select(ReadLicense).ToArray();
        }

        /// <summary>
        /// The usage counters written for the audited system, over all its managed objects; false
        /// when none stand in the store.
        /// </summary>
        public bool TryRead(Guid auditedSystem, out IEnumerable<LicenseUsageInfo> licenseUsage)
        {
            var systemNode = configServer.RetrieveByPathIfExists(LicenseUsageRoot + @"\" + auditedSystem.ToString("N"));
            var counters = (systemNode?.Children ?? new IACNode[0])
                .SelectMany(managedObject => managedObject.Children)
                .Select(counter => new LicenseUsageInfo
                {
                    CounterName = counter.GetAttributeString(CounterNameAttr, counter.Name),
                    LicenseCount = counter.GetAttributeInt32(UsedLicenseCountAttr, 0),
                    ExcludedCount = counter.GetAttributeInt32(ExcludedLicenseCountAttr, 0),
                }).ToArray();
            licenseUsage = counters;
            return counters.Length > 0;
        }

        private static LicenseInfo ReadLicense(IACNode node)
        {
            var type = (LicenseInfo.LicenseType)Enum.Parse(typeof(LicenseInfo.LicenseType), node.GetAttributeString(TypeAttr), true);
            var expirationDate = ReadDate(node, ExpirationDateAttr);
            return new LicenseInfo
            {
                CounterName = node.Name,
                AuditedSystem = new Guid(node.GetAttributeString(DataSourceAttr)),
                CompanyName = node.GetAttributeString(CompanyNameAttr, string.Empty),
                Type = type,
                LicenseCount = node.GetAttributeInt32(LicenseCountAttr, 0),
                ExpirationDate = expirationDate,
                MaintenanceExpirationDate = ReadDate(node, MaintenanceExpirationDateAttr),
                IssuedAt = ReadDate(node, IssuedAtAttr),
                // A trial counter's own expiry is the end of its last trial.
                LastTrialExpirationDate = type == LicenseInfo.LicenseType.Trial || type == LicenseInfo.LicenseType.TrialExpired
                    ? expirationDate : (DateTime?)null,
            };
        }

        /// <summary>Dates are stored as IsoDateTimeParser text; a missing one reads as DateTime.MinValue.</summary>
        private static DateTime ReadDate(IACNode node, string name)
        {
            var text = node.GetAttributeString(name, null);
            return string.IsNullOrEmpty(text) ? DateTime.MinValue : IsoDateTimeParser.Parse(text);
        }
    }

    public sealed class LicenseInfo
    {
        /// <summary>The values of a licence counter's Type attribute.</summary>
        public enum LicenseType
        {
            Unavailable,
            Freeware,
            Trial,
            Enterprise,
            TrialExpired,
            EnterpriseExpired
        }

        public string CounterName { get; set; }
        public Guid AuditedSystem { get; set; }
        public string CompanyName { get; set; }
        public LicenseType Type { get; set; }
        public int LicenseCount { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime MaintenanceExpirationDate { get; set; }
        public DateTime IssuedAt { get; set; }
        public DateTime? LastTrialExpirationDate { get; set; }
    }

    public sealed class LicenseUsageInfo
    {
        public string CounterName { get; set; }
        public int LicenseCount { get; set; }
        public int ExcludedCount { get; set; }
    }
}
