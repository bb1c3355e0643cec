/*
 * Two switches, both on by default, choose whether the group collector fetches owners and members
 * for every group.
 */
namespace Ellavan.O365.AzureAd.MsGraph
{
    public class Office365GroupCollectorOptions
    {
        private bool mIncludeOwnership = true;
        private bool mIncludeMembership = true;

        public bool IncludeOwnership { get => mIncludeOwnership; set => mIncludeOwnership = value; }
        public bool IncludeMembership { get => mIncludeMembership; set => mIncludeMembership = value; }
    }
}
