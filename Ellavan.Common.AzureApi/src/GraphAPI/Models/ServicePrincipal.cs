/*
 * Data-contract model of a service principal that extends GraphObject. The constructor fills in a
 * default type and empty collections. The properties are plain field wrappers whose lowercase
 * names are the serialized member names. RelativePath supplies the fixed path segment
 * "servicePrincipals" for this type. Every member is marked optional, so a value missing from the
 * input does not make deserialization fail.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Ellavan.Common.AzureApi.GraphAPI.Models;

    [DataContract]
    public class ServicePrincipal : GraphObject
    {
        /// <summary>
        /// Nullable, so a value that was never given (null) stays distinct from an explicit false.
        /// </summary>
        private bool? _accountEnabled;
        private List<string> _alternativeNames;
        private List<string> _tags;
        private string _appDisplayName;
        private string _appId;
        private string _appOwnerTenantId;
        /// <summary>
        /// Unlike accountEnabled, this is a plain bool, so it reads false when absent and is always
        /// written as true or false.
        /// </summary>
        private bool _appRoleAssignmentRequired;
        private string _displayName;
        private string _errorUrl;
        private string _homepage;
        private string _logoutUrl;
        private string _preferredTokenSigningKeyThumbprint;
        private string _publisherName;
        private string _samlMetadataUrl;
        private string _servicePrincipalType;
        private List<string> _servicePrincipalNames;
        private List<string> _replyUrls;
        private List<AppRole> _appRoles;
        private List<KeyCredential> _keyCredentials;
        private List<PasswordCredential> _passwordCredentials;
        private List<OAuth2Permission> _oauth2Permissions;
        private List<AddIn> _addIns;

        /// <summary>
        /// Sets defaults for objects created with new: the type "Application", and empty lists so
        /// callers can Add to them without null checks. servicePrincipalNames is not assigned here
        /// and starts null, as do all string fields other than servicePrincipalType.
        /// </summary>
        public ServicePrincipal()
        {
            servicePrincipalType = "Application";
            addIns = new List<AddIn>();
            appRoles = new List<AppRole>();
            alternativeNames = new List<string>();
            keyCredentials = new List<KeyCredential>();
            oauth2Permissions = new List<OAuth2Permission>();
            passwordCredentials = new List<PasswordCredential>();
            replyUrls = new List<string>();
            tags = new List<string>();
            // Inherited member, set so the object carries the type name "ServicePrincipal"
            // alongside the default servicePrincipalType of "Application".
            ObjectType = "ServicePrincipal";
        }

        [DataMember(IsRequired = false)]
        public bool? accountEnabled
        {
            get => _accountEnabled;
            set => _accountEnabled = value;
        }

        [DataMember(IsRequired = false)]
        public List<string> alternativeNames
        {
            get => _alternativeNames;
            set => _alternativeNames = value;
        }

        [DataMember(IsRequired = false)]
        public List<string> tags
        {
            get => _tags;
            set => _tags = value;
        }

        [DataMember(IsRequired = false)]
        public string appDisplayName
        {
            get => _appDisplayName;
            set => _appDisplayName = value;
        }

        [DataMember(IsRequired = false)]
        public string appId
        {
            get => _appId;
            set => _appId = value;
        }

        [DataMember(IsRequired = false)]
        public string appOwnerTenantId
        {
            get => _appOwnerTenantId;
            set => _appOwnerTenantId = value;
        }

        [DataMember(IsRequired = false)]
        public bool appRoleAssignmentRequired
        {
            get => _appRoleAssignmentRequired;
            set => _appRoleAssignmentRequired = value;
        }

        [DataMember(IsRequired = false)]
        public string displayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        [DataMember(IsRequired = false)]
        public string errorUrl
        {
            get => _errorUrl;
            set => _errorUrl = value;
        }

        [DataMember(IsRequired = false)]
        public string homepage
        {
            get => _homepage;
            set => _homepage = value;
        }

        [DataMember(IsRequired = false)]
        public string logoutUrl
        {
            get => _logoutUrl;
            set => _logoutUrl = value;
        }

        [DataMember(IsRequired = false)]
        public string preferredTokenSigningKeyThumbprint
        {
            get => _preferredTokenSigningKeyThumbprint;
            set => _preferredTokenSigningKeyThumbprint = value;
        }

        [DataMember(IsRequired = false)]
        public string publisherName
        {
            get => _publisherName;
            set => _publisherName = value;
        }

        [DataMember(IsRequired = false)]
        public string samlMetadataUrl
        {
            get => _samlMetadataUrl;
            set => _samlMetadataUrl = value;
        }

        /// <summary>
        /// Starts as "Application" from the constructor, and the setter accepts null or any other
        /// string without checks.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string servicePrincipalType
        {
            get => _servicePrincipalType;
            set => _servicePrincipalType = value;
        }

        /// <summary>
        /// Has no constructor default, so code that adds to it must first create the list.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<string> servicePrincipalNames
        {
            get => _servicePrincipalNames;
            set => _servicePrincipalNames = value;
        }

        [DataMember(IsRequired = false)]
        public List<string> replyUrls
        {
            get => _replyUrls;
            set => _replyUrls = value;
        }

        [DataMember(IsRequired = false)]
        public List<AppRole> appRoles
        {
            get => _appRoles;
            set => _appRoles = value;
        }

        /// <summary>
        /// The setter replaces the list reference, so a caller still holding the old list will not
        /// see what is stored afterwards.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<KeyCredential> keyCredentials
        {
            get => _keyCredentials;
            set => _keyCredentials = value;
        }

        [DataMember(IsRequired = false)]
        public List<PasswordCredential> passwordCredentials
        {
            get => _passwordCredentials;
            set => _passwordCredentials = value;
        }

        [DataMember(IsRequired = false)]
        public List<OAuth2Permission> oauth2Permissions
        {
            get => _oauth2Permissions;
            set => _oauth2Permissions = value;
        }

        [DataMember(IsRequired = false)]
        public List<AddIn> addIns
        {
            get => _addIns;
            set => _addIns = value;
        }

        /// <summary>
        /// Getter-only override that returns the same constant for every instance, independent of
        /// any field.
        /// </summary>
        public override string RelativePath
        {
            get => "servicePrincipals";
        }
    }
}
