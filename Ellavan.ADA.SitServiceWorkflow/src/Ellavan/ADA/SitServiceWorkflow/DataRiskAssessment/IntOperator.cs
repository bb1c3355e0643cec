/*
 * Lists eight integer comparisons, from equality and flag tests to ordered comparisons, numbered 0
 * through 7 in declaration order.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectory.Member;
using Ellavan.ADA.Common.Helpers;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public enum IntOperator
	{
		Equals = 0,
		NotEquals,
		HaveFlag,
		NotHaveFlag,
		More,
		Less,
		MoreOrEquals,
		LessOrEquals,
	}
}
