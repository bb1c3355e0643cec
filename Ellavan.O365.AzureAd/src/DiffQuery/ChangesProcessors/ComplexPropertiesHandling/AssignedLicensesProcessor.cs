/*
 * Turns one assigned-licenses change, which holds the previous and current license lists as
 * serialized values, into readable change details named by SKU and service-plan friendly names.
 * The constructor indexes the known SKUs by ObjectId once. HandleProperty then deserializes both
 * lists, flattens each entry to a SKU id plus its disabled plans, and matches the two sides by
 * SkuId. Licenses found on one side only yield one combined license detail plus a plan detail per
 * SKU, while licenses present on both sides are compared by their disabled plans. SKUs missing
 * from the index are left out of every detail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    /// <summary>
    /// Handles only the property returned by PropertyName, which is
    /// AzureAdObjectPropertyNames.AssignedLicenses.
    /// </summary>
    internal sealed class AssignedLicensesProcessor : ComplexPropertyProcessorBase
    {
        /// <summary>
        /// Lookup from SKU ObjectId to its Sku. Assigned licenses are matched against it by SkuId,
        /// so any id not found here produces no output.
        /// </summary>
        private readonly Dictionary<Guid, Sku> _skuDictionary = new Dictionary<Guid, Sku>();

        public AssignedLicensesProcessor(IEnumerable<Sku> skuList, Action<string> logWarningAction) : base(logWarningAction)
        {
            foreach (var sku in skuList)
            {
                var key = sku.ObjectId;

                // On a repeated ObjectId the first Sku is kept and later ones only raise a trace
                // warning, so a duplicate in skuList never throws.
                if (_skuDictionary.ContainsKey(key))
                {
                    Trace.TraceWarning(string.Format(KnownResources.DuplicatedObjectIdErrorFormat, sku.ObjectId, sku.SkuPartNumber));
                    continue;
                }

                _skuDictionary.Add(key, sku);
            }
        }

        public override string PropertyName
        {
            get { return AzureAdObjectPropertyNames.AssignedLicenses; }
        }

        public override IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail change)
        {
            var attributeChanges = new List<AzureAdChangeDetail>();

            // If either side fails to deserialize, an empty list is returned and the change yields
            // no details at all.
            if (!TryDeserializePreviousMultiValues(change, out IEnumerable<Common.MicrosoftGraph.MsGraphAssignedLicense> previousLicenses))
            {
                return attributeChanges;
            }

            if (!TryDeserializeCurrentMultiValues(change, out IEnumerable<Common.MicrosoftGraph.MsGraphAssignedLicense> currentLicenses))
            {
                return attributeChanges;
            }

            // Entries with no SkuId are dropped here, before the dictionaries are built.
            var previousFlatLicenses = ToFlatLicenses(previousLicenses);
            var currentFlatLicenses = ToFlatLicenses(currentLicenses);

            // Keys are SkuIds, and ToDictionary throws if one side holds the same SkuId twice.
            var previousRecords = previousFlatLicenses.ToDictionary(license => license.SkuId);
            var currentrecords = currentFlatLicenses.ToDictionary(license => license.SkuId);

            var added = new List<AssignedLicense>();
            var changed = new List<AssignedLicense>();
            var removed = new List<AssignedLicense>();

            // Licenses on both sides land in changed even when nothing about them differs; the
            // disabled-plan comparison further down decides whether they produce output.
            foreach (var currentRecord in currentrecords)
            {
                if (!previousRecords.ContainsKey(currentRecord.Key))
                {
                    added.Add(currentRecord.Value);
                    continue;
                }

                changed.Add(currentRecord.Value);
            }

            foreach (var previousRecord in previousRecords)
            {
                if (!currentrecords.ContainsKey(previousRecord.Key))
                {
                    removed.Add(previousRecord.Value);
                }
            }

            // Added SkuIds are passed as current values and removed ones as previous values,
            // giving one detail that lists both sides by friendly name.
            if (CreateLicenseChangeDetail(change, added.Select(license => license.SkuId), removed.Select(license => license.SkuId), out AzureAdChangeDetail licenseDetail))
            {
                attributeChanges.Add(licenseDetail);
            }

            // For each newly assigned known SKU, the plans that pass CheckAppliance and are not in
            // the license's DisabledPlans are reported as current values under the SKU's friendly
            // name. If no plan qualifies, no plan detail is added.
            foreach (var addedLicense in added)
            {
                if (_skuDictionary.TryGetValue(addedLicense.SkuId, out var sku))
                {
                    var plans = new List<ServicePlanInfo>();
                    foreach (var plan in sku.ServicePlans)
                    {
                        if (AssignedLicensesParsingHelper.CheckAppliance(plan) && !addedLicense.DisabledPlans.Any(disabled => disabled == plan.ServicePlanId))
                        {
                            plans.Add(plan);
                        }
                    }

                    if (plans.AnySafe())
                    {
                        var planChange = AssignedLicensesParsingHelper.CreatePlanDetail(sku.FriendlyName);
                        planChange.CurrentValues.Add(AssignedLicensesParsingHelper.CreatePlanValue(plans.Select(plan => plan.FriendlyName)));
                        attributeChanges.Add(planChange);
                    }
                }
            }

            // Mirror of the added loop: the plans a removed license had enabled are reported as
            // previous values.
            foreach (var removedLicesne in removed)
            {
                if (_skuDictionary.TryGetValue(removedLicesne.SkuId, out var sku))
                {
                    var plans = new List<ServicePlanInfo>();
                    foreach (var plan in sku.ServicePlans)
                    {
                        if (AssignedLicensesParsingHelper.CheckAppliance(plan) && !removedLicesne.DisabledPlans.Any(disabled => disabled == plan.ServicePlanId))
                        {
                            plans.Add(plan);
                        }
                    }

                    if (plans.AnySafe())
                    {
                        var planChange = AssignedLicensesParsingHelper.CreatePlanDetail(sku.FriendlyName);
                        planChange.PreviousValues.Add(AssignedLicensesParsingHelper.CreatePlanValue(plans.Select(plan => plan.FriendlyName)));
                        attributeChanges.Add(planChange);
                    }
                }
            }

            // Compares disabled plans per SkuId in both directions. Example: previous disabled {A,
            // B} and current disabled {B, C} give addedDisabled {C} and removedDisabled {A}.
            foreach (var currentRecord in changed)
            {
                var previousRecord = previousRecords[currentRecord.SkuId];
                var current = currentrecords[currentRecord.SkuId];

                var addedDisabled = new List<Guid>();
                var removedDisabled = new List<Guid>();

                foreach (var disabledPlan in current.DisabledPlans)
                {
                    if (previousRecord.DisabledPlans.All(plan => plan != disabledPlan))
                    {
                        addedDisabled.Add(disabledPlan);
                    }
                }

                foreach (var disabledPlan in previousRecord.DisabledPlans)
                {
                    if (current.DisabledPlans.All(plan => plan != disabledPlan))
                    {
                        removedDisabled.Add(disabledPlan);
                    }
                }

                if (addedDisabled.Count > 0 || removedDisabled.Count > 0)
                {
                    if (_skuDictionary.TryGetValue(currentRecord.SkuId, out var sku))
                    {
                        // Plans that are no longer disabled (removedDisabled) are now enabled, so
                        // they are written as current values. Newly disabled plans were enabled
                        // before, so they are written as previous values. In the example, A
                        // becomes a current value and C a previous value, provided GetPlanInfos
                        // resolves them for this SKU.
                        var removedAppliances = AssignedLicensesParsingHelper.GetPlanInfos(sku, removedDisabled);
                        var addedAppliances = AssignedLicensesParsingHelper.GetPlanInfos(sku, addedDisabled);

                        if (removedAppliances.Any() || addedAppliances.Any())
                        {
                            var planChange = AssignedLicensesParsingHelper.CreatePlanDetail(sku.FriendlyName);

                            if (removedAppliances.Any())
                            {
                                planChange.CurrentValues.Add(AssignedLicensesParsingHelper.CreatePlanValue(removedAppliances.Select(plan => plan.FriendlyName)));
                            }

                            if (addedAppliances.Any())
                            {
                                planChange.PreviousValues.Add(AssignedLicensesParsingHelper.CreatePlanValue(addedAppliances.Select(plan => plan.FriendlyName)));
                            }

                            attributeChanges.Add(planChange);
                        }
                    }
                }
            }

            return attributeChanges;
        }

        /// <summary>
        /// Lazily yields the indexed Sku for each known id and skips unknown ones. The sequence is
        /// re-run each time it is enumerated.
        /// </summary>
        private IEnumerable<Sku> GetExistingSkus(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                if (_skuDictionary.TryGetValue(id, out var sku))
                {
                    yield return sku;
                }
            }
        }

        /// <summary>
        /// Returns false with a null detail when neither id list resolves to any known SKU, so the
        /// caller adds nothing. Otherwise the detail copies the original property names and holds a
        /// text value on each side that has SKUs.
        /// </summary>
        private bool CreateLicenseChangeDetail(AzureAdChangeDetail originalChange, IEnumerable<Guid> current, IEnumerable<Guid> previous, out AzureAdChangeDetail licenseDetail)
        {
            var licenseChangeDetail = new AzureAdChangeDetail
            {
                PropertyName = originalChange.PropertyName,
                PropertyNameInternal = originalChange.PropertyNameInternal,
                PropertyType = DetailValueType.Text,
            };

            var currentSkus = GetExistingSkus(current);
            var previousSkus = GetExistingSkus(previous);

            if (!currentSkus.Any() && !previousSkus.Any())
            {
                licenseDetail = null;
                return false;
            }

            if (currentSkus.Any())
            {
                licenseChangeDetail.CurrentValues.Add(AssignedLicensesParsingHelper.CreateLicenseValue(currentSkus.Select(sku => sku.FriendlyName)));
            }

            if (previousSkus.Any())
            {
                licenseChangeDetail.PreviousValues.Add(AssignedLicensesParsingHelper.CreateLicenseValue(previousSkus.Select(sku => sku.FriendlyName)));
            }

            licenseDetail = licenseChangeDetail;
            return true;
        }

        private IEnumerable<AssignedLicense> ToFlatLicenses(IEnumerable<Common.MicrosoftGraph.MsGraphAssignedLicense> value)
        {
            foreach (var license in value)
            {
                if (TryConvert(license, out var flat))
                {
                    yield return flat;
                }
            }
        }

        /// <summary>
        /// A license without a SkuId cannot be matched against either side or the SKU index, so it
        /// is rejected. DisabledPlans is passed on as given.
        /// </summary>
        private bool TryConvert(Common.MicrosoftGraph.MsGraphAssignedLicense value, out AssignedLicense flatLicense)
        {
            if (!value.SkuId.HasValue)
            {
                flatLicense = null;
                return false;
            }

            flatLicense = new AssignedLicense(value.SkuId.Value, value.DisabledPlans);
            return true;
        }
    }
}
