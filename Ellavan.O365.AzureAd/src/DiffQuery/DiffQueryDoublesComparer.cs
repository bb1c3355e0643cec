/*
 * Decides whether two AzureAdChange records describe the same change, so that duplicates can be
 * recognised. Compare runs cheap identity checks first (object GUID, path, type, action and
 * Exchange identity) and returns a not-equal result at the first mismatch. Only records that pass
 * every check reach ChangeDetailsCheck, which grades how many change details match. The arguments
 * are order-sensitive, because the action check and the delete branch treat e and s differently.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Ellavan.O365.AzureAdAuditDataModel;

    class DiffQueryDoublesComparer
    {
        public DoubleCompareResult Compare(AzureAdChange e, AzureAdChange s)
        {
            if (e.ObjectGuid != s.ObjectGuid)
                return DoubleCompareResult.NotEqual;

            // Exactly one null path counts as a mismatch; two null paths count as the same path
            // and fall through to the next check.
            if ((e.ObjectPath == null) ^ (s.ObjectPath == null))
                return DoubleCompareResult.NotEqual;

            if (e.ObjectPath != null &&
                s.ObjectPath != null &&
                !e.ObjectPath.Equals(s.ObjectPath, StringComparison.Ordinal))
                return DoubleCompareResult.NotEqual;

            if (!e.ObjectType.Equals(s.ObjectType, StringComparison.Ordinal))
                return DoubleCompareResult.NotEqual;

            if (!ActionTypeCheck(e.Action, s.Action))
                return DoubleCompareResult.NotEqual;

            // Deletes skip the Exchange identity check, so two deletes of one object still match
            // when that identity differs.
            if (e.Action != ActionType.Delete && e.ExchangeIdentity != s.ExchangeIdentity)
                return DoubleCompareResult.NotEqual;

            if (e.Action == ActionType.Delete)
            {
                // A delete that has details on one side only is still reported as a full match,
                // and the case is logged.
                if (e.ChangeDetails.Count == 0 && s.ChangeDetails.Count > 0 ||
                    (e.ChangeDetails.Count > 0 && s.ChangeDetails.Count == 0)) //for back compat
                {
                    Trace.TraceInformation("diff_doubles: unexpected modify {0} with {1} and {2}", e.ObjectGuid, e.ChangeDetails.Count, s.ChangeDetails.Count);
                    return DoubleCompareResult.CompletelyEqual;
                }
            }

            return ChangeDetailsCheck(e.ChangeDetails, s.ChangeDetails);
        }

        private static bool ActionTypeCheck(ActionType e, ActionType s)
        {
            // This rule is one-way: Disable in e matches Modify in s, but Modify in e against
            // Disable in s is a mismatch.
            if (e == ActionType.Disable && s == ActionType.Modify)
                return true;

            if (e == s)
                return true;

            return false;
        }
        /// <summary>
        /// Every pair of details is compared with the result's own comparer, and each matching s
        /// entry is added to EqualChangeDetails. The match count measured against s.Count picks the
        /// grade. For example, if s has 3 details, 3 matches give CompletelyEqual, 0 give NotEqual
        /// and 1 gives ChangeDetailsEqual. An empty s gives CompletelyEqual, since 0 equals 0 and
        /// that test comes first.
        /// </summary>
        private static DoubleCompareResult ChangeDetailsCheck(IList<AzureAdChangeDetail> e, IList<AzureAdChangeDetail> s)
        {
            var ret = new DoubleCompareResult();
            for (var i = 0; i < e.Count; i++)
            {
                for (var j = 0; j < s.Count; j++)
                {
                    if (ret.Comparer.Equals(e[i], s[j]))
                        ret.EqualChangeDetails.Add(s[j]);
                }
            }

            if (ret.EqualChangeDetails.Count == s.Count)
                ret.Result = DoubleCompareResult.DoubleDetailsCompareResultType.CompletelyEqual;
            else if (ret.EqualChangeDetails.Count == 0)
                ret.Result = DoubleCompareResult.DoubleDetailsCompareResultType.NotEqual;
            else
                ret.Result = DoubleCompareResult.DoubleDetailsCompareResultType.ChangeDetailsEqual;

            return ret;
        }
    }
}
