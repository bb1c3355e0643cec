using System;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Snapshots.AzureAD.Model;

namespace Ellavan.O365.Teams.Snapshots.AzureAD
{
    public partial class AzureADSnapshotWriter
    {
        /// <summary>
        /// Each child of a team's owners or users node is one user. The user is added to the
        /// snapshot once, under its directory id, and linked to the team: children of the owners
        /// node as owners, the others with their user type (member or guest).
        /// </summary>
        private void ProcessMemberships(IACNode membersNode, AzureAdSnapshot snapshot, Guid teamId)
        {
            // Node names compare ignoring case, as CheckChildByName found the owners node.
            var isOwners = string.Equals(membersNode.Name, Y00Y.DecryptString(770230044), StringComparison.OrdinalIgnoreCase);
            foreach (var userNode in membersNode.Children)
            {
                var userId = userNode.GetAttributeGuid(Y00Y.DecryptString(770229620));
                if (!snapshot.Users.ContainsKey(userId))
                {
                    var user = new User(userId)
                    {
                        Name = userNode.CheckAttribute(Y00Y.DecryptString(770229383))?.GetString(),
                        UPN = userNode.CheckAttribute(Y00Y.DecryptString(770229262))?.GetString()
                    };
                    user.AddProperties(GetPropertiesFromNode(MappingContainer.UserMapping, userNode));
                    snapshot.Users[userId] = user;
                }

                snapshot.TeamsMembership.Add(new TeamMembership(teamId, userId)
                {
                    Role = isOwners ? Y00Y.DecryptString(770228966) : userNode.CheckAttribute(ADConstants.UserType)?.GetString()
                });
            }
        }
    }
}
