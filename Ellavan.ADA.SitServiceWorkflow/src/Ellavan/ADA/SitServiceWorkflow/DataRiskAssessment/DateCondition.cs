/*
 * Defines the two date age comparisons and the contract that evaluates a condition to true or
 * false for one object's read context.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectory.Member;
using Ellavan.ADA.Common.Helpers;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public enum DateAgeOperator
    {
        OlderThan = 0,
        NotOlderThan = 1,
    }

	public interface IConditionCalculator
	{
		bool GetResult(IObjectPropertiesReadContext confObject);
	}
}
