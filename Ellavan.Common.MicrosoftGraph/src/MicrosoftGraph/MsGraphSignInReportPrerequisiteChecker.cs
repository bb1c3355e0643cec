/*
 * Reports whether a user holds one of the given directory roles and whether the tenant has an
 * enabled premium subscription, the two prerequisites for sign-in reports. Check runs both tests
 * and returns the results through out parameters. CheckForAdPremiumSubscription reads the tenant's
 * subscribed SKUs, modelled by MsGraphSubscribedSku, and compares them with two fixed name lists
 * built once in the static constructor. It matches SKU part numbers first and falls back to
 * service plan names only when that finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph.Models;

namespace Ellavan.Common.MicrosoftGraph
{
    public static class MsGraphSignInReportPrerequisiteChecker
    {
        /// <summary>
        /// Names compared, ignoring case, with each SKU's part number in the first scenario.
        /// </summary>
        private static readonly List<string> PremiumRoleNames;
        /// <summary>
        /// Names compared, ignoring case, with the service plan names of enabled SKUs in the
        /// fallback scenario.
        /// </summary>
        private static readonly List<string> PremiumServicePlanNames;


        static MsGraphSignInReportPrerequisiteChecker()
        {
            PremiumRoleNames = new List<string>(
                      new[]
                      {
                          "Office 365 Apps for business",
                          "Office 365 Apps for enterprise",
                          "Azure Active Directory Premium P2",
                          "Azure Active Directory Premium P1"
                      });

            PremiumServicePlanNames = new List<string>(
                    new[]
                    {
                        "Office 365 Apps for business",
                        "Office 365 Apps for enterprise",
                    });
        }

        /// <summary>
        /// Returns true in every case, so callers must read roles and AdPremiumSubscription for the
        /// outcome.
        /// </summary>
        public static bool Check(IGraphApiConnection gConn, string userName, IEnumerable<string> roleNames, out bool roles, out bool AdPremiumSubscription)
        {
            // Both flags start false, so a null or empty roleNames leaves roles false and skips
            // the role lookup.
            roles = false;
            AdPremiumSubscription = false;

            // test user has necessary role
            if (roleNames != null)
                if (roleNames.Count() > 0)
                {
                    var userRoles = MsGraphRoleManager.GetUserRoles(gConn, userName);

                    // Display names are matched with default string equality, which is
                    // case-sensitive, unlike the SKU checks.
                    roles = userRoles.Any(a => roleNames.Contains(a.displayName));
                }

            // check active directory subscription
            AdPremiumSubscription = CheckForAdPremiumSubscription(gConn);

            return true;
        }

        private static bool CheckForAdPremiumSubscription(IGraphApiConnection gConn)
        {
            var api = new MsGraphObjectsApi<MsGraphSubscribedSku>();
            var skus = api.GetAll(gConn, null);

            // A SKU passes only if its part number is in PremiumRoleNames and its CapabilityStatus
            // equals "Enabled", both ignoring case; for example, part number "azure active
            // directory premium p1" with status "ENABLED" sets out1 true.
            var out1 = skus.Any(a => PremiumRoleNames.Contains(a?.SkuPartNumber, StringComparer.OrdinalIgnoreCase) && string.Compare(a?.CapabilityStatus, "Enabled", StringComparison.OrdinalIgnoreCase) == 0);

            Trace.TraceInformation($"AdPremiumSubscription scenario 1 is {out1}");

            // no premium SKU found, so check the service plans of enabled SKUs:
            if (!out1)
            {
                Trace.TraceInformation("scenario 2");

                out1 = skus.Any(id =>
                {
                    // Null SKUs, SKUs that are not enabled and SKUs without service plans fall
                    // through to false.
                    if (string.Compare(id?.CapabilityStatus, "Enabled", StringComparison.OrdinalIgnoreCase) == 0)
                        if (id?.ServicePlans != null)
                            return id.ServicePlans.Any(a => PremiumServicePlanNames.Contains(a.ServicePlanName, StringComparer.OrdinalIgnoreCase));

                    return false;
                });

                Trace.TraceInformation($"AdPremiumSubscription scenario 2 is {out1}");
            }

            return out1;
        }
    }

    /// <summary>
    /// The DataMember names map Graph's camelCase JSON fields onto these properties.
    /// </summary>
    [DataContract]
    public class MsGraphSubscribedSku : MsGraphObject, ISubscribedSku, IGraphObject
    {
        [DataMember(Name = "capabilityStatus")]
        public string CapabilityStatus { get; set; }

        [DataMember(Name = "consumedUnits")]
        public int? ConsumedUnits { get; set; }

        [DataMember(Name = "prepaidUnits")]
        public MsGraphLicenseUnitsDetail PrepaidUnits { get; set; }

        [DataMember(Name = "servicePlans")]
        public List<MsGraphServicePlanInfo> ServicePlans { get; set; }

        [DataMember(Name = "skuId")]
        public Guid? SkuId { get; set; }

        [DataMember(Name = "skuPartNumber")]
        public string SkuPartNumber { get; set; }

        [DataMember(Name = "appliesTo")]
        public string AppliesTo { get; set; }

        /// <summary>
        /// Relative endpoint for subscribed SKUs under the v1.0 API.
        /// </summary>
        public override string RelativePath => "/v1.0/subscribedSkus";
    }
}
