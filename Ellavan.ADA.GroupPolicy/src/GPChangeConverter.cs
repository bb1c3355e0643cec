/*
 * Converts group policy changes into ADChangeElem records by running the shared base conversion,
 * then adding the policy's identifier and name as object properties.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Data;
using Ellavan.ADA.ParsingFramework.Data;
using Ellavan.Common.Services;
using Ellavan.ADA.GroupPolicy;

namespace Ellavan.ADA.GroupPolicy
{
    public class GPChangeConverter : ChangeConverter
    {
        public virtual List<ADChangeElem> ConvertToAdce(IEnumerable<GpChange> gpChanges)
        {
            ThrowHelper.ThrowIfNull(gpChanges, "gpChanges");

            // Each element goes through the single-change overload, so a null element throws
            // there; the result is built eagerly as a list.
            return gpChanges.Select(c => ConvertToAdce(c)).ToList();
        }

        public virtual ADChangeElem ConvertToAdce(GpChange gpChange)
        {
            ThrowHelper.ThrowIfNull(gpChange, "gpChange");
            ADChangeElem change = base.ConvertToAdce(gpChange);
            change.htObjProps[Constants.cltPolicyId] = gpChange.PolicyGuid.ToString();
            change.htObjProps[Constants.cltPolicyName] = gpChange.PolicyName;
            return change;
        }
    }
}
