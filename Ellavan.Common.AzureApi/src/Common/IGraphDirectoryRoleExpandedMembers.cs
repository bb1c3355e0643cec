// Written from its callers (049 GraphObjectTypesHelper, 102 RoleMembershipProcessor): a directory role read with its members expanded (MsGraphDirectoryRoleExpandedMembers).
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphDirectoryRoleExpandedMembers : IGraphDirectoryRole
    {
    }
}
