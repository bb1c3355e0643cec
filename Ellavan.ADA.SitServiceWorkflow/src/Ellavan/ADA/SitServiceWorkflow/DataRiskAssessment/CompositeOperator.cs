/*
 * Names two ways of combining: And (0) and Or (1).
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectory.Member;
using Ellavan.ADA.Common.Helpers;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public enum CompositeOperator
	{
		And = 0,
		Or,
	}
}
