/*
 * Reads the Teams product license from the configuration server and records how many users a scope
 * item consumes against it. GetLicense resolves the license info under the licenses node and turns
 * it into a License, or returns null when the Teams entry is missing. UpdateLicenseUsage walks or
 * builds the usage branch product → scope item → users, then writes the count and update marker
 * and stores the leaf. CreateChild is the shared helper that makes a missing node and attaches it
 * to its parent.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.O365.Teams.Common.Logging;
using System.Collections.Generic;

namespace Ellavan.O365.Teams.Common.Licenses
{
    public class LicenseManager : ILicenseManager
    {
        private readonly IConfigServer _configServer;

        public LicenseManager(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        /// <summary>
        /// The License is built inside the using block because IsOutOfCompliance reads the licenses
        /// node itself, not the extracted info, so the node must still be open when the object is
        /// built.
        /// </summary>
        public License GetLicense()
        {
            ILicenseInfo licenseInfo;
            using (IACNode licensesNode = _configServer.RetrieveByPath(Ellavan.Common.AuditCore.ConfigurationServer.Constants.LicensesNodePath))
            {
                try
                {
                    licenseInfo = LicenseUtils.GetLicenseInfo(licensesNode, Constants.TeamsLicenseName);
                }
                catch (KeyNotFoundException ex)
                {
                    // A missing Teams entry is reported as a KeyNotFoundException; it is logged
                    // and turned into a null result, so callers must handle null.
                    Logger.Error(string.Format(Constants.AbsentLicenseErrorMessage, typeof(ILicenseInfo)), ex);
                    return null;
                }

                return new License
                {
                    DaysLeft = LicenseUtils.DaysLeft(licenseInfo),
                    IsExpired = LicenseUtils.IsExpired(licenseInfo),
                    IsFreeware = LicenseUtils.IsFreeware(licenseInfo),
                    LicenseType = licenseInfo.Type,
                    IsUnavailable = LicenseUtils.IsUnavailable(licenseInfo),
                    IsEvaluation = LicenseUtils.IsEvaluation(licenseInfo),
                    IsOutOfCompliance = LicenseUtils.IsOutOfCompliance(licensesNode)
                };
            }
        }

        public void UpdateLicenseUsage(string scopeItemID, int usages)
        {
            using (IACNode licenseUsageNode = _configServer.RetrieveByPath(Ellavan.Common.AuditCore.ConfigurationServer.Constants.LicenseUsagePath))
            {
                IACNode product = null;
                IACNode node = null;
                IACNode acNode = null;
                try
                {
                    // Each level reuses an existing child by name and creates one only when
                    // absent, so repeated calls for the same scopeItemID update one node and add
                    // no duplicates.
                    product = licenseUsageNode.CheckChildByName(Constants.TeamsLicenseName) ??
                                       CreateChild(licenseUsageNode, Constants.TeamsLicenseName);
                    node = product.CheckChildByName(scopeItemID) ??
                                    CreateChild(product, scopeItemID);
                    acNode =
                     node.CheckChildByName(Constants.ItemTypeUsers) ??
                     CreateChild(node, Constants.ItemTypeUsers, Constants.ItemsCell);
                    acNode.SetAttribute(Constants.AttributeUsage, usages);
                    acNode.SetAttribute(Constants.AttributeUpdated, Constants.UpdatedNow);
                    // Only the leaf node is passed to Store, in overwrite mode, after both
                    // attributes are set.
                    _configServer.Store(acNode, EnumStoreMode.Overwrite);
                }
                finally
                {
                    // The three navigated nodes are disposed here even if a lookup or store
                    // throws; the outer usage node is disposed afterward by its using block.
                    product?.Dispose();
                    node?.Dispose();
                    acNode?.Dispose();
                }
            }
        }

        /// <summary>
        /// Passing no value creates a node from the path alone. The child is returned still
        /// attached, and the caller is responsible for disposing it.
        /// </summary>
        internal static IACNode CreateChild(IACNode parent, string path, string value = null)
        {
            IACNode child = value == null ? ACNodeFactory.CreateNode(path) : ACNodeFactory.CreateNode(path, value);
            parent.AddChild(child);
            return child;
        }
    }
}
