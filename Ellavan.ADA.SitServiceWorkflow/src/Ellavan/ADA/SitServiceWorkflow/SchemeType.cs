/*
 * Three scheme placements with explicit numbers: Excluded 0, InObject 1, InTable 2.
 */
namespace Ellavan.ADA.SitServiceWorkflow
{
	public enum SchemeType
	{
		Excluded = 0,
		InObject = 1,
		InTable = 2
	}
}
