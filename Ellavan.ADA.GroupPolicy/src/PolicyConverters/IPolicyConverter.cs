/*
 * Declares a converter that turns one ADChangeElem into zero or more GroupPolicyObjectChange
 * items.
 */
using System.Collections.Generic;
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.PolicyConverters
{
    interface IPolicyConverter
	{
        IEnumerable<GroupPolicyObjectChange> Convert(ADChangeElem change);
	}
}
