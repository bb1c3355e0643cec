/*
 * Builds change-detail entries and comma-joined text values that describe licenses and their
 * service plans, and selects a SKU's service plans by id or by name. Every member is static and
 * keeps no state. The constants hold the same delimiter and property-name text that the methods
 * write inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    public class AssignedLicensesParsingHelper
    {
        public const string LicenseDelimiter = ", ";

        /// <summary>
        /// The {0} slot takes a SKU's friendly name, so "E3" gives "\"E3\" License Assigned Plans".
        /// </summary>
        public const string PlanPropNameFormat = "\"{0}\" License Assigned Plans";

        public const string PlanDelimiter = ", ";

        public const string AssignedLicensesPropertyName = "assignedLicenses";

        /// <summary>
        /// Creates a detail with no values whose display name is built from the same text as
        /// PlanPropNameFormat, with "servicePlans" as its internal name. It is typed Complex, so
        /// callers add the values afterwards, for example from CreatePlanValue.
        /// </summary>
        public static AzureAdChangeDetail CreatePlanDetail(string skuFriendlyName)
        {
            AzureAdChangeDetail azureAdChangeDetail = new AzureAdChangeDetail();
            azureAdChangeDetail.PropertyName = string.Format("\"{0}\" License Assigned Plans", skuFriendlyName);
            azureAdChangeDetail.PropertyNameInternal = "servicePlans";
            azureAdChangeDetail.PropertyType = DetailValueType.Complex;
            return azureAdChangeDetail;
        }

        /// <summary>
        /// Joins the names in their enumeration order with ", ", so ["A", "B"] becomes "A, B". An
        /// empty sequence gives an empty string.
        /// </summary>
        public static AzureAdValue CreateLicenseValue(IEnumerable<string> licenses)
        {
            AzureAdValue azureAdValue = new AzureAdValue();
            azureAdValue.Value = string.Join(", ", licenses);
            return azureAdValue;
        }

        public static AzureAdValue CreatePlanValue(IEnumerable<string> plans)
        {
            AzureAdValue azureAdValue = new AzureAdValue();
            azureAdValue.Value = string.Join(", ", plans);
            return azureAdValue;
        }

        /// <summary>
        /// A null or empty AppliesTo counts as not user-applicable. Otherwise the check is a
        /// case-insensitive substring search, so "User" and "users" pass but "Company" does not.
        /// </summary>
        public static bool CheckAppliance(ServicePlanInfo plan)
        {
            if (string.IsNullOrEmpty(plan.AppliesTo))
            {
                return false;
            }

            return plan.AppliesTo.IndexOf("User", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Lazily yields the SKU's plans whose ServicePlanId is in planIds, in the SKU's own order.
        /// A plan is yielded once even if its id repeats, and ids missing from the SKU are ignored.
        /// planIds is scanned again for every plan, so it should be a stable collection.
        /// </summary>
        public static IEnumerable<ServicePlanInfo> GetPlanInfos(Sku sku, IEnumerable<Guid> planIds)
        {
            foreach (ServicePlanInfo plan in sku.ServicePlans)
            {
                if (planIds.Any((Guid id) => id == plan.ServicePlanId))
                {
                    yield return plan;
                }
            }
        }

        /// <summary>
        /// Matches on Name with ordinal, case-sensitive string equality. In all other ways it
        /// behaves like the id overload: lazy, in SKU order, and one result per matching plan.
        /// </summary>
        public static IEnumerable<ServicePlanInfo> GetPlanInfos(Sku sku, IEnumerable<string> planNames)
        {
            foreach (ServicePlanInfo plan in sku.ServicePlans)
            {
                if (planNames.Any((string name) => name == plan.Name))
                {
                    yield return plan;
                }
            }
        }
    }
}
