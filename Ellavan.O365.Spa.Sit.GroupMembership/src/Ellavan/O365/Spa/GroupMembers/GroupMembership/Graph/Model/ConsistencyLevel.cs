/*
 * Names five consistency levels, numbered from zero in declared order.
 */
namespace Ellavan.O365.Spa.GroupMembers.GroupMembership.Graph.Model
{
	public enum ConsistencyLevel
	{
		BoundedStaleness,
		ConsistentPrefix,
		Eventual,
		Session,
		Strong,
	}
}
