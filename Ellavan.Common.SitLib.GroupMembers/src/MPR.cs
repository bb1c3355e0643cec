// GroupMembersLookup imports this namespace, but no line of this assembly calls anything from it
// (MPR: the mpr.dll network-connection API). Declared so that the using resolves; nothing is
// added to it.
namespace Ellavan.Common.SitLib.GroupMembers.MPR
{
}
