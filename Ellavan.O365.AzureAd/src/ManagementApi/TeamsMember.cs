/*
 * Two mutable data holders: a Teams member with a user principal name, a display name and a role,
 * and a key/value property pair. Both store values through plain backing fields with no
 * validation, so null is kept as given.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class TeamsMember
    {
        public string UserPrincipalName { get => _UserPrincipalName; set => _UserPrincipalName = value; }
        public TeamsMemberRoleType Role { get => _Role; set => _Role = value; }
        public string DisplayName { get => _DisplayName; set => _DisplayName = value; }

        private string _UserPrincipalName;
        private TeamsMemberRoleType _Role;
        private string _DisplayName;
    }

    public class TeamsProperty
    {
        public string Key { get => _Key; set => _Key = value; }
        public string Value { get => _Value; set => _Value = value; }

        private string _Key;
        private string _Value;
    }
}
