/*
 * Classifies a group from its GroupTypes list and its security and mail flags.
 */
using Ellavan.Auditing.Filters.AzureAd;

namespace Ellavan.O365.AzureAd.Snapshot
{
   internal class GroupTypeProvider
   {
      /// <summary>
      /// Checks run in order, so Unified wins over both flags, and a group with both flags set plus
      /// DynamicMembership is MailEnabledSecurity, because that check comes before the dynamic
      /// test.
      /// </summary>
      public static GroupType GetGroupType(Group group)
      {
         if (group.GroupTypes.Contains(GroupTypes.Unified))
         {
            return GroupType.Microsoft365;
         }

         if (group.SecurityEnabled && group.MailEnabled)
         {
            return GroupType.MailEnabledSecurity;
         }

         if (group.SecurityEnabled)
         {
            return group.GroupTypes.Contains(GroupTypes.DynamicMembership) ? GroupType.SecurityDynamic : GroupType.SecurityAssigned;
         }

         return group.GroupTypes.Contains(GroupTypes.DynamicMembership) ? GroupType.DynamicDistribution : GroupType.DistributionAssigned;
      }
   }
}
