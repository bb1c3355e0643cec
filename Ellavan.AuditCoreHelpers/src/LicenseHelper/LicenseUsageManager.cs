using System;
using System.Diagnostics;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
    /// <summary>
    /// Missing from the tree; written from its callers (102, 114) in the shape of 011's
    /// Ellavan.ADA.Common.Licensing.LicenseUsageManager, which 028 cannot reference. Records how
    /// many licences a scope (managed object) of an audited system uses, as a counter node
    /// LicenseUsage\{system}\{scope}\{counter} (ids in "N" form) with the attributes that the
    /// licence readers take (CounterName, UsedLicenseCount). It writes the count only: it grants
    /// nothing and checks no licence.
    /// </summary>
    public class LicenseUsageManager
    {
        private const string LicenseUsageRootName = "LicenseUsage";
        private const string LicenseCounterType = "LicenseCounter";
        private const string CounterNameAttr = "CounterName";
        private const string UsedLicenseCountAttr = "UsedLicenseCount";

        private readonly Guid auditedSystemGuid;
        private readonly Guid managedObjectGuid;

        public LicenseUsageManager(Guid auditedSystemGuid, Guid managedObjectGuid)
        {
            this.auditedSystemGuid = auditedSystemGuid;
            this.managedObjectGuid = managedObjectGuid;
        }

        /// <summary>
        /// As 011's writer: when the store holds no license usage root nothing is written. The
        /// counter's other attributes are kept. Failures are traced, never thrown.
        /// </summary>
        public void SetUsedLicensesCountSafe(int count, string counterName)
        {
            try
            {
                IConfigServer configServer = ConfigServerFactory.GetInstance();
                using (IACNode rootNode = configServer.RetrieveByPathIfExists(LicenseUsageRootName, 0))
                {
                    if (rootNode == null)
                    {
                        Trace.TraceError("(LicenseUsageManager.SetUsedLicensesCountSafe) License usage root node is absent.");
                        return;
                    }
                }

                IACNode counterNode = ACNodeFactory.CreateNode(string.Join("\\", LicenseUsageRootName,
                    auditedSystemGuid.ToString("N"), managedObjectGuid.ToString("N"), counterName), LicenseCounterType);
                counterNode.SetAttribute(CounterNameAttr, counterName);
                counterNode.SetAttribute(UsedLicenseCountAttr, count);
                configServer.Store(counterNode, EnumStoreMode.CreatePath);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Cannot write used licenses count {0} of {1} for {2}/{3}: {4}", count, counterName, auditedSystemGuid, managedObjectGuid, ex);
            }
        }
    }
}
