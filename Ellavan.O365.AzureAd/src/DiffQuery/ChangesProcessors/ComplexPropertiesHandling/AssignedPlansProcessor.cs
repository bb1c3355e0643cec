/*
 * Rewrites an assignedPlans change detail in place. Each current value is deserialized as a list
 * of assigned plans and sorted by capability status: plans whose status is Enabled become the
 * current value, and plans whose status is Deleted become the previous value. Plans with other
 * statuses are dropped, and the detail's original previous values are discarded. Each list is
 * turned into one comma-joined string of service plan names.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal sealed class AssignedPlansProcessor : ComplexPropertyProcessorBase
    {
        public const string AssignedPlansPropName = "assignedPlans";

        public override string PropertyName => "assignedPlans";

        public override IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail detail)
        {
            Dictionary<string, string> enabledPlanNames = new Dictionary<string, string>();
            Dictionary<string, string> disabledPlanNames = new Dictionary<string, string>();
            foreach (AzureAdValue sourceValue in detail.CurrentValues)
            {
                // A value that cannot be deserialized is traced and skipped, while the other
                // current values are still processed.
                List<MsGraphAssignedPlan> planValues = Deserialize<List<MsGraphAssignedPlan>>(sourceValue.Value);
                if (planValues == null)
                {
                    Trace.TraceError("Source value of assignedPlans can not be deserialized from snapshot");
                    continue;
                }

                foreach (MsGraphAssignedPlan planValue in planValues)
                {
                    // The first Enabled entry for an id wins. Enabled is matched ignoring case,
                    // but Deleted below is matched exactly. An id that is Enabled in one entry and
                    // Deleted in another lands in both dictionaries.
                    if (!enabledPlanNames.ContainsKey(planValue.ServicePlanId) && planValue.CapabilityStatus.EqualsOrdinalIgnoreCase("Enabled"))
                    {
                        enabledPlanNames[planValue.ServicePlanId] = planValue.Service;
                    }
                    else if (!disabledPlanNames.ContainsKey(planValue.ServicePlanId) && planValue.CapabilityStatus.Equals("Deleted"))
                    {
                        disabledPlanNames[planValue.ServicePlanId] = planValue.Service;
                    }
                }
            }

            // Cleared only after all current values have been read, because the loop above
            // enumerates CurrentValues.
            detail.CurrentValues.Clear();
            detail.PreviousValues.Clear();
            if (enabledPlanNames.Any())
            {
                detail.CurrentValues.Add(getPlanValue(enabledPlanNames));
            }

            if (disabledPlanNames.Any())
            {
                detail.PreviousValues.Add(getPlanValue(disabledPlanNames));
            }

            detail.PropertyType = DetailValueType.Complex;
            // Always returns the same detail object, mutated, as a single-element sequence, even
            // when both value lists end up empty.
            return new AzureAdChangeDetail[1] { detail };
        }

        /// <summary>
        /// Resolves each id to a display name, passing the stored service name as well. Names are
        /// joined with ", " in dictionary order, so ids A and B give "nameA, nameB".
        /// </summary>
        private AzureAdValue getPlanValue(Dictionary<string, string> servicePlanNames)
        {
            string ids = string.Empty;
            foreach (string id in servicePlanNames.Keys)
            {
                ids = ids + ((!string.IsNullOrEmpty(ids)) ? ", " : string.Empty) + AzureAdHelper.ServicePlanNamesContainer.GetServicePlanName(id, servicePlanNames[id]);
            }

            return new AzureAdValue
            {
                Value = ids
            };
        }
    }
}
