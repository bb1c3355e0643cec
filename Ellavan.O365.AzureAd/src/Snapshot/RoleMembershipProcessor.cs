/*
 * Removes members flagged as deleted from a directory role's expanded member list. Roles of any
 * other concrete type pass through unchanged, and every path returns true.
 */
using Ellavan.Auditing.Services;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.MicrosoftGraph;
#nullable enable

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal class RoleMembershipProcessor : IProcessor<IGraphDirectoryRoleExpandedMembers>
    {
        public bool Process(IGraphDirectoryRoleExpandedMembers role)
        {
            if (!(role is MsGraphDirectoryRoleExpandedMembers expandedMembers))
                return true;

            expandedMembers.Members?.RemoveAll(member => member.IsDeleted);
			return true;
        }
    }
}
