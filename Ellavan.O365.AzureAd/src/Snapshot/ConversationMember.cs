using Ellavan.O365.AzureAd;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Snapshot shape of one conversation member; OnPremisesSyncEnabled is false unless set.
    /// </summary>
    public class ConversationMember : AzureAdObject
    {
        // The role 106's TeamNodeBuilder gives the owners of a team (Microsoft Graph's role name).
        public const string RoleOwner = "owner";

        public string DisplayName { get; set; }
        public string UPN { get; set; }
        public string Email { get; set; }
        public string UserType { get; set; }
        public string JobTitle { get; set; }
        public bool OnPremisesSyncEnabled { get; set; }
    }
}
