/*
 * Accumulates a numerator and denominator for one risk expert. Add(SiteCollectionMetrics) grows
 * the denominator with the counts of the object kinds the expert covers.
 * Add(ObjectsSubtreePermissionsSet) grows the numerator with the items of a subtree that some
 * principal reaches with a risky permission. Calculate reports both values in a RiskResult named
 * after the expert. The counters are never reset, so they sum over every Add call, including calls
 * made after SetRiskExpert swaps the expert.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.RiskAssessmentService;
using Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Calculator
{
    internal class RiskCalculator
    {
        /// <summary>
        /// Not readonly, because SetRiskExpert replaces it while keeping the running counters.
        /// </summary>
        private IRiskExpert _riskExpert;
        private int _numerator;
        private int _denominator;

        public RiskCalculator(IRiskExpert riskExpert)
        {
            _riskExpert = Throw.IfNullElseReturn(riskExpert, o.kl(584465864));
        }

        public void SetRiskExpert(IRiskExpert riskExpert)
        {
            _riskExpert = Throw.IfNullElseReturn(riskExpert, o.kl(584465864));
        }

        /// <summary>
        /// A null metrics object is ignored. Otherwise only the kinds the expert covers are added.
        /// For example, an expert covering files and list items with 10 files, 4 folders and 6 list
        /// items adds 16.
        /// </summary>
        public void Add(SiteCollectionMetrics metrics)
        {
            if (metrics == null)
            {
                return;
            }

            if (_riskExpert.IsRiskObjectType(SpoObjectType.ListItemFile))
            {
                _denominator += metrics.FilesCount;
            }

            if (_riskExpert.IsRiskObjectType(SpoObjectType.ListItemFolder))
            {
                _denominator += metrics.FoldersCount;
            }

            if (_riskExpert.IsRiskObjectType(SpoObjectType.ListItem))
            {
                _denominator += metrics.ListItemsCount;
            }
        }

        /// <summary>
        /// Each of the three object kinds in a subtree is counted at most once, however many
        /// principal sets qualify for it.
        /// </summary>
        public void Add(ObjectsSubtreePermissionsSet objectsSubtreePermissionsSet)
        {
            // Bit flags for the kinds already counted in this subtree. They are local, so every
            // subtree starts over.
            var riskCheckedItemType = RiskObjectType.None;
            var subtreeInfo = objectsSubtreePermissionsSet.ObjectsSubtreeInfo;
            foreach (PrincipalPermissionSet set in objectsSubtreePermissionsSet.PrincipalsPermissions)
            {
                // There is no length check here. An empty kind still sets its flag and adds zero,
                // which lets the early exit below fire.
                if ((riskCheckedItemType & RiskObjectType.ListItem) != RiskObjectType.ListItem &&
                    _riskExpert.IsRiskPrincipalPermissionOnObject(set.Principal, set.Permissions,
                        SpoObjectType.ListItem))
                {
                    // Example: a subtree with 3 list items and 5 files. The first set qualifies on
                    // files and adds 5. A later set that qualifies on files and list items adds
                    // only 3.
                    _numerator += subtreeInfo.ListItemIds.Length;
                    riskCheckedItemType |= RiskObjectType.ListItem;
                }

                if ((riskCheckedItemType & RiskObjectType.ListItemFolder) != RiskObjectType.ListItemFolder &&
                    _riskExpert.IsRiskPrincipalPermissionOnObject(set.Principal, set.Permissions,
                        SpoObjectType.ListItemFolder))
                {
                    _numerator += subtreeInfo.FoldersIds.Length;
                    riskCheckedItemType |= RiskObjectType.ListItemFolder;
                }

                if ((riskCheckedItemType & RiskObjectType.ListItemFile) != RiskObjectType.ListItemFile &&
                    _riskExpert.IsRiskPrincipalPermissionOnObject(set.Principal, set.Permissions,
                        SpoObjectType.ListItemFile))
                {
                    _numerator += subtreeInfo.FilesIds.Length;
                    riskCheckedItemType |= RiskObjectType.ListItemFile;
                }

                // Once every kind the expert covers has been counted, the remaining sets cannot
                // change the numerator.
                if (riskCheckedItemType == _riskExpert.GetRiskTypes())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reading the result leaves the counters intact, so repeated calls return the same values
        /// until more Adds arrive.
        /// </summary>
        public RiskResult Calculate()
        {
            RiskResult result = new RiskResult(_riskExpert.RiskName);
            result.Value = _numerator;
            result.MaxValue = _denominator;
            return result;
        }
    }
}
