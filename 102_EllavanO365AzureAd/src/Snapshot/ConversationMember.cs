using Ellavan.O365.AzureAd;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Snapshot shape of one conversation member; OnPremisesSyncEnabled is false unless set.
    /// </summary>
    public class ConversationMember : AzureAdObject
    {
        public string DisplayName { get; set; }
        public string UPN { get; set; }
        public string Email { get; set; }
        public string UserType { get; set; }
        public string JobTitle { get; set; }
        public bool OnPremisesSyncEnabled { get; set; }
    }
}
