/*
 * Lists six string tests, numbered 0 through 5 in declaration order, with Equals first and Empty
 * last.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectory.Member;
using Ellavan.ADA.Common.Helpers;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public enum StringOperator
	{
		Equals = 0,
		NotEquals,
		Contains,
		StartsWith,
		EndsWith,
		Empty,
	}
}
