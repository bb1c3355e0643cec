/*
 * Collects drill-down IDs for one risk expert. The walk over a subtree's principal sets is the
 * same as the one RiskCalculator uses for its numerator. Instead of counting, it concatenates the
 * list item, folder and file IDs of every covered kind that some principal reaches with a risky
 * permission. It returns false with a null set when nothing qualifies.
 */
using System;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.IndexReader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown
{
    internal class DrillDownProvider
    {
        private readonly IRiskExpert _riskExpert;
        /// <summary>
        /// Computed once in the constructor, so the expert's object-type answers are fixed at that
        /// point.
        /// </summary>
        private readonly RiskObjectType _riskGoalType;

        public DrillDownProvider(IRiskExpert riskExpert)
        {
            _riskExpert = riskExpert ?? throw new ArgumentNullException(o.kl(584465913));
            _riskGoalType = _riskExpert.GetRiskTypes();
        }

        /// <summary>
        /// Returns true and a DrillDownSet holding the site collection ID and the selected IDs when
        /// at least one nonempty kind qualifies.
        /// </summary>
        public bool GetDrillDownIds(int siteCollectionId, ObjectsSubtreePermissionsSet objectsSubtreePermissionsSet,
            out DrillDownSet drillDownSet)
        {
            var riskCheckedItemType = RiskObjectType.None;
            var subtreeInfo = objectsSubtreePermissionsSet.ObjectsSubtreeInfo;
            // Concat is deferred in LINQ. The IDs are read from the subtree arrays only when IdSet
            // is enumerated.
            var selectedIds = Enumerable.Empty<int>();
            foreach (var set in objectsSubtreePermissionsSet.PrincipalsPermissions)
            {
                // Empty kinds are skipped and never get their flag. So when a covered kind has no
                // IDs, the flags cannot reach the goal and every set is examined.
                if ((riskCheckedItemType & RiskObjectType.ListItem) != RiskObjectType.ListItem &&
                    objectsSubtreePermissionsSet.ObjectsSubtreeInfo.ListItemIds.Length != 0 &&
                    _riskExpert.IsRiskPrincipalPermissionOnObject(set.Principal, set.Permissions,
                        SpoObjectType.ListItem))
                {
                    // Each kind's IDs are appended at most once per subtree, so a subtree's IDs do
                    // not repeat across qualifying principals.
                    selectedIds = selectedIds.Concat(subtreeInfo.ListItemIds);
                    riskCheckedItemType |= RiskObjectType.ListItem;
                }

                if ((riskCheckedItemType & RiskObjectType.ListItemFolder) != RiskObjectType.ListItemFolder &&
                    objectsSubtreePermissionsSet.ObjectsSubtreeInfo.FoldersIds.Length != 0 &&
                    _riskExpert.IsRiskPrincipalPermissionOnObject(set.Principal, set.Permissions,
                        SpoObjectType.ListItemFolder))
                {
                    selectedIds = selectedIds.Concat(subtreeInfo.FoldersIds);
                    riskCheckedItemType |= RiskObjectType.ListItemFolder;
                }

                if ((riskCheckedItemType & RiskObjectType.ListItemFile) != RiskObjectType.ListItemFile &&
                    objectsSubtreePermissionsSet.ObjectsSubtreeInfo.FilesIds.Length != 0 &&
                    _riskExpert.IsRiskPrincipalPermissionOnObject(set.Principal, set.Permissions,
                        SpoObjectType.ListItemFile))
                {
                    selectedIds = selectedIds.Concat(subtreeInfo.FilesIds);
                    riskCheckedItemType |= RiskObjectType.ListItemFile;
                }

                // Stops once every kind the expert covers has contributed its IDs.
                if (riskCheckedItemType == _riskGoalType)
                {
                    break;
                }
            }

            // Example: if only files qualify, the flags equal ListItemFile, the result is true and
            // the set holds just the file IDs.
            bool result = riskCheckedItemType != RiskObjectType.None;
            drillDownSet = result ? new DrillDownSet(_riskExpert.RiskName, siteCollectionId, selectedIds) : null;
            return result;
        }
    }
}
