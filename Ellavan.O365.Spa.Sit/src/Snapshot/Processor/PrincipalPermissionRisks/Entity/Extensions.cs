/*
 * Turns an expert's object-type answers into RiskObjectType flags. Only ListItem, ListItemFile and
 * ListItemFolder are tested.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Entity
{
    internal static class Extensions
    {
        /// <summary>
        /// Example: an expert covering list items and files yields ListItem | ListItemFile. An
        /// expert covering only sites yields None.
        /// </summary>
        public static RiskObjectType GetRiskTypes(this IRiskExpert riskExpert)
        {
            var result = RiskObjectType.None;
            if (riskExpert.IsRiskObjectType(SpoObjectType.ListItem))
            {
                result |= RiskObjectType.ListItem;
            }

            if (riskExpert.IsRiskObjectType(SpoObjectType.ListItemFile))
            {
                result |= RiskObjectType.ListItemFile;
            }

            if (riskExpert.IsRiskObjectType(SpoObjectType.ListItemFolder))
            {
                result |= RiskObjectType.ListItemFolder;
            }

            return result;
        }
    }
}
