// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): the ELM
// licence, as the product's licensing keeps it in the configuration server (the licences node,
// read through Ellavan.Common.AuditCore.ConfigurationServer.LicenseUtils, audited system "ELM").
// No licence record for ELM counts as an unavailable licence.
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace ELMLib.License
{
    public interface ILicenseManager
    {
        bool IsExpired { get; }
        bool IsUnavailable { get; }
        bool IsFreeware { get; }
    }

    public class LicenseManager : ILicenseManager
    {
        readonly ILicenseInfo info;

        /// <summary>Reads the licence once; a store without a licence for ELM leaves it unavailable.</summary>
        public LicenseManager(IConfigServer configServer)
        {
            using (var licenses = configServer.RetrieveByPathIfExists(Constants.LicensesNodePath))
            {
                if (licenses == null) return;
                try
                {
                    info = LicenseUtils.GetLicenseInfo(licenses, ProductInfo.GetProductInfo().ProductCode);
                }
                catch (KeyNotFoundException)
                {
                    info = null;
                }
            }
        }

        public bool IsUnavailable => info == null || LicenseUtils.IsUnavailable(info);
        public bool IsExpired => info != null && LicenseUtils.IsExpired(info);
        public bool IsFreeware => info != null && LicenseUtils.IsFreeware(info);
    }
}
