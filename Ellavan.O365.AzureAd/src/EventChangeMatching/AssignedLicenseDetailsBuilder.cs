/*
 * Turns one audit property holding previous and current assigned-license text into change details
 * for Azure AD audit records. TryBuild parses both values into Sku lists through TryParseSkus and
 * TryParseSku, then sorts the SKUs by ObjectId into added, removed and kept. From those groups it
 * emits a license summary detail and per-SKU service plan details. Friendly names come from the
 * SKU catalog given to the constructor and held in _skusDict, so SKUs missing from that catalog
 * never appear in the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    /// <summary>
    /// Both MaapiPropertyName and ChangePropertyName resolve to the same "Assigned License" text.
    /// </summary>
    class AssignedLicenseDetailsBuilder : MaapiChangeDetailBuilder
    {
        /// <summary>
        /// Catalog of known SKUs keyed by ObjectId. It is filled once by the constructor and later
        /// only read, to look up friendly names and full service plan lists.
        /// </summary>
        private readonly Dictionary<Guid, Snapshot.Sku> _skusDict = new Dictionary<Guid, Snapshot.Sku>();

        private readonly string _changeName = "Assigned License";

        /// <summary>
        /// When two catalog entries share an ObjectId, the first one is kept and each later one
        /// only produces a trace warning, so duplicates never make construction fail.
        /// </summary>
        public AssignedLicenseDetailsBuilder(IEnumerable<Snapshot.Sku> initSkus)
        {
            foreach (Snapshot.Sku init in initSkus)
            {
                if (!_skusDict.ContainsKey(init.ObjectId))
                    _skusDict.Add(init.ObjectId, init);
                else
                    System.Diagnostics.Trace.TraceWarning("Duplicated sku ObjectId '{0}' by SkuPartNumber '{1}'", init.ObjectId, init.SkuPartNumber);
            }
        }

        protected override string MaapiPropertyName => ChangePropertyName;

        protected override string ChangePropertyName => _changeName;

        /// <summary>
        /// One static parser instance is shared by every builder.
        /// </summary>
        static readonly Ellavan.Common.Services.NestedBracketsParser Parser = new Ellavan.Common.Services.NestedBracketsParser();

        /// <summary>
        /// Returns false only when the bracket parser rejects the text. SKUs that fail TryParseSku
        /// are dropped silently, so a value with no readable SKU still returns true with an empty
        /// list.
        /// </summary>
        private bool TryParseSkus(string rawSkus, out IEnumerable<Snapshot.Sku> skus)
        {
            IEnumerable<Ellavan.Common.Services.NestedBracketsParser.BracketPosition> positions;
            if (!Parser.TryParse(rawSkus, out positions))
            {
                skus = null;
                return false;
            }

            var resultSkus = new List<Snapshot.Sku>();
            foreach (Ellavan.Common.Services.NestedBracketsParser.BracketPosition position in positions)
            {
                // Only bracket pairs at nesting level 2 are treated as SKU entries.
                if (position.Level == 2)
                {
                    // The slice leaves out both bracket characters: with Start 5 and End 20 it
                    // begins at index 6 and is 14 characters long, covering indexes 6 to 19.
                    int start = (position.Start + 1);
                    Snapshot.Sku sku;
                    if (TryParseSku(rawSkus.Substring(start, position.End - start), out sku))
                    {
                        resultSkus.Add(sku);
                    }
                }
            }

            skus = resultSkus;
            return true;
        }

        /// <summary>
        /// Separates one SKU text into its plans part, running from the first "[{" to the next ']',
        /// and the comma-separated fields outside it. It fails when either marker is missing, when
        /// a SkuId field is not a GUID, when no non-empty SkuName is found, or when a plan item
        /// trims to empty.
        /// </summary>
        public static bool TryParseSku(string rawSku, out Snapshot.Sku sku)
        {
            var resultSku = new Snapshot.Sku();
            int pos = rawSku.IndexOf("[{", StringComparison.OrdinalIgnoreCase);
            if (pos < 0)
            {
                sku = null;
                return false;
            }

            int endOfServicePlans = rawSku.IndexOf(']'.ToString(), pos, StringComparison.OrdinalIgnoreCase);
            int endOfSku;
            if (endOfServicePlans < 0)
            {
                sku = null;
                return false;
            }

            endOfSku = endOfServicePlans;

            string servicePlansPart = rawSku.Substring(pos, endOfSku - pos + 1);
            // Replace removes every occurrence of the plans text, leaving only the surrounding
            // fields for the comma split.
            string infoString = rawSku.Replace(servicePlansPart, String.Empty);

            // Fields are matched by case-insensitive prefix and any other field is ignored; if a
            // prefix occurs twice, the later field wins.
            foreach (string infoPart in infoString.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string infoTrimmed = infoPart.Trim();
                if (infoTrimmed.StartsWith("SkuName:", StringComparison.OrdinalIgnoreCase))
                {
                    // 8 is the length of "SkuName:", so the rest of the field becomes
                    // SkuPartNumber, including any whitespace right after the colon.
                    resultSku.SkuPartNumber = infoTrimmed.Substring(8, infoTrimmed.Length - 8);
                }
                if (infoTrimmed.StartsWith("SkuId:", StringComparison.OrdinalIgnoreCase))
                {
                    Guid skuIdSer;
                    // 6 is the length of "SkuId:". A SKU with no SkuId field is not rejected and
                    // keeps whatever ObjectId a new Sku starts with.
                    if (Guid.TryParse(infoTrimmed.Substring(6, infoTrimmed.Length - 6), out skuIdSer))
                        resultSku.ObjectId = skuIdSer;
                    else
                    {
                        sku = null;
                        return false;
                    }
                }
            }

            if (String.IsNullOrEmpty(resultSku.SkuPartNumber))
            {
                sku = null;
                return false;
            }

            // Drops the first 15 characters of the plans text and any trailing ']' characters.
            // Substring throws if the plans text is shorter than 15 characters.
            string servicePlansString = servicePlansPart.Substring(15, servicePlansPart.Length - 15).TrimEnd(']');
            
            // Pieces are split on '}' with empty pieces removed, so only a whitespace-only piece
            // reaches the failure branch. Each trimmed piece becomes a plan Name with no
            // ServicePlanId set.
            foreach (string servicePlanNameItem in servicePlansString.Split(new char[1] { '}' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string servicePlanName = servicePlanNameItem.Trim();
                if (!String.IsNullOrEmpty(servicePlanName))
                {
                    var sericePlan = new Snapshot.ServicePlanInfo()
                    {
                        Name = servicePlanName
                    };
                    resultSku.ServicePlans.Add(sericePlan);
                }
                else
                {
                    sku = null;
                    return false;
                }
            }

            sku = resultSku;
            return true;
        }

        /// <summary>
        /// Fails when CheckMaapiProperty rejects the property or either value cannot be parsed;
        /// otherwise it returns true, possibly with an empty list. Details are appended in a fixed
        /// order: the license summary, then plans for added SKUs, removed SKUs, and SKUs present on
        /// both sides.
        /// </summary>
        public override bool TryBuild(MaapiProperty property, out IEnumerable<Ellavan.O365.AzureAdAuditDataModel.AzureAdChangeDetail> changeDetails)
        {
            if (!CheckMaapiProperty(property))
            {
                changeDetails = null;
                return false;
            }

            var resultList = new List<Ellavan.O365.AzureAdAuditDataModel.AzureAdChangeDetail>();

            IEnumerable<Snapshot.Sku> currentSkus;
            // Only the first element of CurrentValue and of PreviousValue is read.
            if (!TryParseSkus(property.CurrentValue[0], out currentSkus))
            {
                changeDetails = null;
                return false;
            }
            IEnumerable<Snapshot.Sku> previousSkus;
            if (!TryParseSkus(property.PreviousValue[0], out previousSkus))
            {
                changeDetails = null;
                return false;
            }
            // ToDictionary throws ArgumentException if one value lists the same ObjectId twice.
            var currentSkusDict = currentSkus.ToDictionary(s => s.ObjectId);
            var previousSkusDict = previousSkus.ToDictionary(s => s.ObjectId);

            var addedSkus = new List<Snapshot.Sku>();
            var removedSkus = new List<Snapshot.Sku>();
            var normalSkus = new List<Snapshot.Sku>();

            // SKUs are compared only by ObjectId. A SKU found only in the current value counts as
            // added and one found in both counts as kept; the next loop marks previous-only SKUs
            // as removed.
            foreach (var currentSki in currentSkusDict)
            {
                if (previousSkusDict.ContainsKey(currentSki.Key))
                {
                    normalSkus.Add(currentSki.Value);
                }
                else
                {
                    addedSkus.Add(currentSki.Value);
                }
            }

            foreach (var previousSki in previousSkusDict)
            {
                if (!currentSkusDict.ContainsKey(previousSki.Key))
                {
                    removedSkus.Add(previousSki.Value);
                }
            }
            
            Ellavan.O365.AzureAdAuditDataModel.AzureAdChangeDetail licChangesDetail;
            // Added IDs fill the summary's current side and removed IDs its previous side. No
            // summary is added when neither side has a catalog match.
            if (CreateLicenseDetailsWithOneValue(addedSkus.Select(s => s.ObjectId), removedSkus.Select(s => s.ObjectId), out licChangesDetail))
            {
                resultList.Add(licChangesDetail);
            }
            
            // For each added SKU found in the catalog, this collects the catalog plans that pass
            // CheckAppliance and whose ServicePlanId matches no plan of the parsed SKU. They are
            // reported as current values under the SKU's friendly name.
            foreach (var skuFromAdded in addedSkus)
            {
                Snapshot.Sku skuFromInit;
                if (_skusDict.TryGetValue(skuFromAdded.ObjectId, out skuFromInit))
                {
                    var servicePlans = new List<Snapshot.ServicePlanInfo>();

                    foreach (var plan in skuFromInit.ServicePlans)
                    {
                        if (O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CheckAppliance(plan) && (!skuFromAdded.ServicePlans.Any(p => p.ServicePlanId == plan.ServicePlanId)))
                            servicePlans.Add(plan);
                    }
                    if (servicePlans.OneIsNotNull())
                    {
                        var planDetail = O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanDetail(skuFromInit.FriendlyName);
                        planDetail.CurrentValues.Add(O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanValue(servicePlans.Select(p => p.FriendlyName)));
                        resultList.Add(planDetail);
                    }
                }
            }

            // Mirrors the added loop for removed SKUs, putting the plan names into PreviousValues.
            foreach (var skuFromRemoved in removedSkus)
            {
                Snapshot.Sku skuFromInit;
                if (_skusDict.TryGetValue(skuFromRemoved.ObjectId, out skuFromInit))
                {
                    var servicePlans = new List<Snapshot.ServicePlanInfo>();

                    foreach (var plan in skuFromInit.ServicePlans)
                    {
                        if (O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CheckAppliance(plan) && (!skuFromRemoved.ServicePlans.Any(p => p.ServicePlanId == plan.ServicePlanId)))
                            servicePlans.Add(plan);
                    }
                    if (servicePlans.OneIsNotNull())
                    {
                        var planDetail = O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanDetail(skuFromInit.FriendlyName);
                        planDetail.PreviousValues.Add(O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanValue(servicePlans.Select(p => p.FriendlyName)));
                        resultList.Add(planDetail);
                    }
                }
            }

            // normalSki comes from currentSkusDict, so newSku is that same object; plan names are
            // compared case-insensitively.
            foreach (var normalSki in normalSkus)
            {
                var newSku = currentSkusDict[normalSki.ObjectId];
                var oldSku = previousSkusDict[normalSki.ObjectId];

                var newPlans = new List<string>();
                var oldPlans = new List<string>();

                // Names in the new SKU but not the old one go into oldPlans, and the next loop
                // puts names in the old SKU but not the new one into newPlans. Example: old plans
                // A and B with new plans B and C give newPlans [A] and oldPlans [C], so catalog
                // plans found for A land in CurrentValues and those for C in PreviousValues.
                foreach (var newPlan in newSku.ServicePlans)
                {
                    if (oldSku.ServicePlans.All(p => !string.Equals(p.Name, newPlan.Name, StringComparison.OrdinalIgnoreCase)))
                        oldPlans.Add(newPlan.Name);
                }

                foreach (var oldPlan in oldSku.ServicePlans)
                {
                    if (newSku.ServicePlans.All(p => !string.Equals(p.Name, oldPlan.Name, StringComparison.OrdinalIgnoreCase)))
                        newPlans.Add(oldPlan.Name);
                }

                // A detail is added only when the names differ, the SKU is in the catalog, and
                // GetPlanInfos returns at least one plan for either side.
                if (newPlans.Count > 0 || oldPlans.Count > 0)
                {
                    Snapshot.Sku skuFromInit;
                    if (_skusDict.TryGetValue(normalSki.ObjectId, out skuFromInit))
                    {
                        var newServicePlans = O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.GetPlanInfos(skuFromInit, newPlans);
                        var oldServicePlans = O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.GetPlanInfos(skuFromInit, oldPlans);

                        if (newServicePlans.Any() || oldServicePlans.Any())
                        {
                            var planDetail = O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanDetail(skuFromInit.FriendlyName);
                            if (newServicePlans.Any())
                                planDetail.CurrentValues.Add(O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanValue(newServicePlans.Select(p => p.FriendlyName)));
                            if (oldServicePlans.Any())
                                planDetail.PreviousValues.Add(O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreatePlanValue(oldServicePlans.Select(p => p.FriendlyName)));
                            resultList.Add(planDetail);
                        }
                    }
                }
            }
            changeDetails = resultList;
            return true;
        }

        /// <summary>
        /// Builds the summary text detail named by ChangePropertyName from catalog SKUs only; IDs
        /// missing from the catalog contribute nothing.
        /// </summary>
        private bool CreateLicenseDetailsWithOneValue(IEnumerable<Guid> newLicenses, IEnumerable<Guid> oldLicenses, out Ellavan.O365.AzureAdAuditDataModel.AzureAdChangeDetail changeDetail)
        {
            var result = new Ellavan.O365.AzureAdAuditDataModel.AzureAdChangeDetail
            {
                PropertyName = ChangePropertyName,
                PropertyNameInternal = ChangePropertyName,
                PropertyType = Ellavan.O365.AzureAdAuditDataModel.DetailValueType.Text
            };

            var currentSkus = GetInitSkus(newLicenses);
            var previousSkus = GetInitSkus(oldLicenses);
            // GetInitSkus is a lazy iterator, so each Any and Select call here repeats the catalog
            // lookups.
            if (!currentSkus.Any() && !previousSkus.Any())
            {
                changeDetail = null;
                return false;
            }

            if (currentSkus.Any())
            {
                result.CurrentValues.Add(O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreateLicenseValue(currentSkus.Select(s => s.FriendlyName)));
            }

            if (previousSkus.Any())
            {
                result.PreviousValues.Add(O365.AzureAd.DiffQuery.AssignedLicensesParsingHelper.CreateLicenseValue(previousSkus.Select(s => s.FriendlyName)));
            }
            changeDetail = result;
            return true;
        }

        /// <summary>
        /// Yields catalog SKUs for the given IDs in input order and skips unknown IDs; nothing runs
        /// until the result is enumerated.
        /// </summary>
        private IEnumerable<Snapshot.Sku> GetInitSkus(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                Snapshot.Sku sku;
                if (_skusDict.TryGetValue(id, out sku))
                    yield return sku;
            }
        }
    }
}
