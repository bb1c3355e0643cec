/*
 * Contract that builds a BasicGroup from one object's property read context through a single
 * Create method.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Helpers;
using Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public interface IGroupCreator
	{
		BasicGroup Create(IObjectPropertiesReadContext obj);
	}
}
