// Written from its caller (GroupMembersLookup.GetAdGroupType): the ADSI group type flags (iads.h)
// were lost from this assembly.
namespace Ellavan.Common.SitLib.GroupMembers.AD
{
    /// <summary>
    /// Scope bits of the AD groupType attribute.
    /// </summary>
    internal enum ADS_GROUP_TYPE_ENUM : uint
    {
        ADS_GROUP_TYPE_GLOBAL_GROUP = 0x00000002,
        ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP = 0x00000004,
        ADS_GROUP_TYPE_UNIVERSAL_GROUP = 0x00000008,
    }
}
