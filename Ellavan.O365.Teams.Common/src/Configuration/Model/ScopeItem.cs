/*
 * Describes one monitored scope: an item ID and type, the Office 365 tenant, a credential type,
 * and slots for both a user account and an app account. The two account slots are set
 * independently, and nothing here ties them to CredentialType. FullName builds a display path from
 * the tenant.
 */
namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class ScopeItem
    {
        private string _itemId;
        private string _itemType;
        private string _office365Tenant;
        private AuthType _credentialType;
        private AccountInfo _accountInfo;
        private AppAccountInfo _appAccountInfo;

        public string ItemId
        {
            get { return _itemId; }
            internal set { _itemId = value; }
        }

        public string ItemType
        {
            get { return _itemType; }
            internal set { _itemType = value; }
        }

        public string Office365Tenant
        {
            get { return _office365Tenant; }
            internal set { _office365Tenant = value; }
        }

        public AuthType CredentialType
        {
            get { return _credentialType; }
            internal set { _credentialType = value; }
        }

        public AccountInfo AccountInfo
        {
            get { return _accountInfo; }
            internal set { _accountInfo = value; }
        }

        public AppAccountInfo AppAccountInfo
        {
            get { return _appAccountInfo; }
            internal set { _appAccountInfo = value; }
        }

        public string FullName
        {
            get
            {
                // For tenant "tenantA" this yields "tenantA/Teams"; a null tenant gives "/Teams",
                // because interpolation renders null as empty.
                return $"{Office365Tenant}/Teams";
            }
        }
    }
}
