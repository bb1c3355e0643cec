/*
 * Holds a directory user as a data contract: a data-contract serializer reads and writes each
 * property under the camel-case name in its DataMember attribute, while calling code uses the
 * Pascal-case properties. Every property is a plain field-backed getter and setter with no
 * validation, conversion or default, so whatever the payload carries is stored unchanged. Lists,
 * nullable flags, nested objects and date-time strings stay null when the payload leaves them out.
 * The class also supplies a fixed relative path for the base type and string constants that name
 * password-policy values and assigned-plan fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi.Models;

namespace Ellavan.Common.MicrosoftGraph
{
    /// <summary>
    /// Registers the nested assigned-plan type as a known type of this contract, so the
    /// data-contract serializer accepts instances of it in this object's graph, such as the
    /// elements of AssignedPlans.
    /// </summary>
    [KnownType(typeof(AzureApi.GraphApi.Models.MsGraphDataModel.MsGraphAssignedPlan))]
    [DataContract]
    public class MsGraphUser : AzureApi.GraphApi.Models.MsGraphDataModel.MsGraphObject, AzureApi.Common.IGraphUser
    {
        // Added for 102's UserConverter: the values of passwordPolicies it reads, and the names of
        // the assigned plan fields it traces when one is missing or wrong.
        public const string DisablePasswordExpirationPolicy = "DisablePasswordExpiration";
        /// <summary>
        /// These are const members, not data members, so the serializer never writes them. C#
        /// copies const values into calling assemblies at compile time, so callers must be rebuilt
        /// after changing one.
        /// </summary>
        public const string DisableStrongPasswordPolicy = "DisableStrongPassword";
        /// <summary>
        /// Dotted form made of the collection's wire name plus a member name inside each plan.
        /// Renaming the assignedPlans DataMember here would leave this text out of step, and
        /// nothing enforces the match.
        /// </summary>
        public const string AssignedPlanServicePlanId = "assignedPlans.servicePlanId";
        public const string AssignedPlanAssignedDateTime = "assignedPlans.assignedDateTime";

        /// <summary>
        /// Overrides the base type's path with the fixed segment "users". It has no DataMember
        /// attribute, so it is never part of the serialized payload.
        /// </summary>
        public override string RelativePath
        {
            get
            {
                return "users";
            }
        }

        #region IGraphUser implementation

        private string _userPrincipalName;

        /// <summary>
        /// The wire name is userPrincipalName but the property is Upn. The serializer matches only
        /// the DataMember Name, so renaming the property leaves the payload unchanged, while
        /// changing Name stops this value from being read.
        /// </summary>
        [DataMember(Name = "userPrincipalName")]
        public string Upn
        {
            get
            {
                return _userPrincipalName;
            }
            set
            {
                _userPrincipalName = value;
            }
        }


        /// <summary>
        /// Nullable, so an accountEnabled missing from the payload stays null and can be told apart
        /// from an explicit false. Code reading it has to decide how to treat null.
        /// </summary>
        private bool? _accountEnabled;

        [DataMember(Name = "accountEnabled")]
        public bool? AccountEnabled
        {
            get
            {
                return _accountEnabled;
            }
            set
            {
                _accountEnabled = value;
            }
        }


        /// <summary>
        /// Stored as free text with no check against a fixed set of values, so any string the
        /// payload carries is accepted.
        /// </summary>
        private string _ageGroup;

        [DataMember(Name = "ageGroup")]
        public string AgeGroup
        {
            get
            {
                return _ageGroup;
            }
            set
            {
                _ageGroup = value;
            }
        }


        /// <summary>
        /// Lists are never initialized here, so a user read without assignedLicenses has null
        /// rather than an empty list. Check for null before iterating or adding.
        /// </summary>
        private List<MsGraphAssignedLicense> _assignedLicenses;

        [DataMember(Name = "assignedLicenses")]
        public List<MsGraphAssignedLicense> AssignedLicenses
        {
            get
            {
                return _assignedLicenses;
            }
            set
            {
                _assignedLicenses = value;
            }
        }


        /// <summary>
        /// Its element type is the nested plan type listed in KnownType above. The AssignedPlan
        /// constants name members of these elements, not properties of this class.
        /// </summary>
        private List<AzureApi.GraphApi.Models.MsGraphDataModel.MsGraphAssignedPlan> _assignedPlans;

        [DataMember(Name = "assignedPlans")]
        public List<AzureApi.GraphApi.Models.MsGraphDataModel.MsGraphAssignedPlan> AssignedPlans
        {
            get
            {
                return _assignedPlans;
            }
            set
            {
                _assignedPlans = value;
            }
        }


        /// <summary>
        /// Null when the payload has no identities. Elements are kept in payload order, and
        /// duplicates are not removed.
        /// </summary>
        private List<MsGraphObjectIdentity> _identities;

        [DataMember(Name = "identities")]
        public List<MsGraphObjectIdentity> Identities
        {
            get
            {
                return _identities;
            }
            set
            {
                _identities = value;
            }
        }


        /// <summary>
        /// Nested object that is null unless the payload includes passwordProfile. Setting it
        /// replaces the whole profile, not single fields of it.
        /// </summary>
        private MsGraphPasswordProfile _passwordProfile;

        [DataMember(Name = "passwordProfile")]
        public MsGraphPasswordProfile PasswordProfile
        {
            get
            {
                return _passwordProfile;
            }
            set
            {
                _passwordProfile = value;
            }
        }


        /// <summary>
        /// Plain strings with no format check. Null and empty are different states: null means the
        /// member was absent, and an empty list means it was present with no entries.
        /// </summary>
        private List<string> _businessPhones;

        [DataMember(Name = "businessPhones")]
        public List<string> BusinessPhones
        {
            get
            {
                return _businessPhones;
            }
            set
            {
                _businessPhones = value;
            }
        }


        private string _city;

        [DataMember(Name = "city")]
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
            }
        }


        private string _companyName;

        [DataMember(Name = "companyName")]
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                _companyName = value;
            }
        }


        /// <summary>
        /// Kept as raw text rather than mapped to a fixed set, so an unexpected value from the
        /// payload is stored without error.
        /// </summary>
        private string _consentProvidedForMinor;

        [DataMember(Name = "consentProvidedForMinor")]
        public string ConsentProvidedForMinor
        {
            get
            {
                return _consentProvidedForMinor;
            }
            set
            {
                _consentProvidedForMinor = value;
            }
        }


        private string _country;

        [DataMember(Name = "country")]
        public string Country
        {
            get
            {
                return _country;
            }
            set
            {
                _country = value;
            }
        }


        private string _department;

        [DataMember(Name = "department")]
        public string Department
        {
            get
            {
                return _department;
            }
            set
            {
                _department = value;
            }
        }


        /// <summary>
        /// No fallback to GivenName or Surname, so this stays null whenever displayName is absent,
        /// even when the name parts are set.
        /// </summary>
        private string _displayName;

        [DataMember(Name = "displayName")]
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }


        private string _employeeId;

        [DataMember(Name = "employeeId")]
        public string EmployeeId
        {
            get
            {
                return _employeeId;
            }
            set
            {
                _employeeId = value;
            }
        }


        private string _faxNumber;

        [DataMember(Name = "faxNumber")]
        public string FaxNumber
        {
            get
            {
                return _faxNumber;
            }
            set
            {
                _faxNumber = value;
            }
        }


        private string _givenName;

        [DataMember(Name = "givenName")]
        public string GivenName
        {
            get
            {
                return _givenName;
            }
            set
            {
                _givenName = value;
            }
        }


        /// <summary>
        /// Same null-versus-empty rule as the other string lists: absent in the payload means null
        /// here.
        /// </summary>
        private List<string> _imAddresses;

        [DataMember(Name = "imAddresses")]
        public List<string> ImAddresses
        {
            get
            {
                return _imAddresses;
            }
            set
            {
                _imAddresses = value;
            }
        }


        private string _jobTitle;
        [DataMember(Name = "jobTitle")]
        public string JobTitle
        {
            get
            {
                return _jobTitle;
            }
            set
            {
                _jobTitle = value;
            }
        }


        private string _legalAgeGroupClassification;
        [DataMember(Name = "legalAgeGroupClassification")]
        public string LegalAgeGroupClassification
        {
            get
            {
                return _legalAgeGroupClassification;
            }
            set
            {
                _legalAgeGroupClassification = value;
            }
        }


        /// <summary>
        /// Separate from Upn and OtherMails. Nothing here keeps these values consistent, so each
        /// must be read on its own.
        /// </summary>
        private string _mail;
        [DataMember(Name = "mail")]
        public string Mail
        {
            get
            {
                return _mail;
            }
            set
            {
                _mail = value;
            }
        }


        private string _mailNickname;
        [DataMember(Name = "mailNickname")]
        public string MailNickname
        {
            get
            {
                return _mailNickname;
            }
            set
            {
                _mailNickname = value;
            }
        }


        private string _mobilePhone;
        [DataMember(Name = "mobilePhone")]
        public string MobilePhone
        {
            get
            {
                return _mobilePhone;
            }
            set
            {
                _mobilePhone = value;
            }
        }


        private string _onPremisesDistinguishedName;
        [DataMember(Name = "onPremisesDistinguishedName")]
        public string OnPremisesDistinguishedName
        {
            get
            {
                return _onPremisesDistinguishedName;
            }
            set
            {
                _onPremisesDistinguishedName = value;
            }
        }


        /// <summary>
        /// Opaque string stored as received. Nothing here decodes or validates it.
        /// </summary>
        private string _onPremisesImmutableId;
        [DataMember(Name = "onPremisesImmutableId")]
        public string OnPremisesImmutableId
        {
            get
            {
                return _onPremisesImmutableId;
            }
            set
            {
                _onPremisesImmutableId = value;
            }
        }


        /// <summary>
        /// Kept as the raw date-time string. Nothing parses it, so comparing or sorting needs a
        /// parse first, and malformed text is stored without error.
        /// </summary>
        private string _onPremisesLastSyncDateTime;
        [DataMember(Name = "onPremisesLastSyncDateTime")]
        public string OnPremisesLastSyncDateTime
        {
            get
            {
                return _onPremisesLastSyncDateTime;
            }
            set
            {
                _onPremisesLastSyncDateTime = value;
            }
        }


        private string _onPremisesSecurityIdentifier;
        [DataMember(Name = "onPremisesSecurityIdentifier")]
        public string OnPremisesSecurityIdentifier
        {
            get
            {
                return _onPremisesSecurityIdentifier;
            }
            set
            {
                _onPremisesSecurityIdentifier = value;
            }
        }


        /// <summary>
        /// Nullable like AccountEnabled: null means the payload gave no value, which differs from
        /// false.
        /// </summary>
        private bool? _onPremisesSyncEnabled;
        [DataMember(Name = "onPremisesSyncEnabled")]
        public bool? OnPremisesSyncEnabled
        {
            get
            {
                return _onPremisesSyncEnabled;
            }
            set
            {
                _onPremisesSyncEnabled = value;
            }
        }


        private string _onPremisesDomainName;
        [DataMember(Name = "onPremisesDomainName")]
        public string OnPremisesDomainName
        {
            get
            {
                return _onPremisesDomainName;
            }
            set
            {
                _onPremisesDomainName = value;
            }
        }


        private string _onPremisesSamAccountName;
        [DataMember(Name = "onPremisesSamAccountName")]
        public string OnPremisesSamAccountName
        {
            get
            {
                return _onPremisesSamAccountName;
            }
            set
            {
                _onPremisesSamAccountName = value;
            }
        }


        private string _onPremisesUserPrincipalName;
        [DataMember(Name = "onPremisesUserPrincipalName")]
        public string OnPremisesUserPrincipalName
        {
            get
            {
                return _onPremisesUserPrincipalName;
            }
            set
            {
                _onPremisesUserPrincipalName = value;
            }
        }


        /// <summary>
        /// Null when absent. Entries are not deduplicated or normalized for case.
        /// </summary>
        private List<string> _otherMails;
        [DataMember(Name = "otherMails")]
        public List<string> OtherMails
        {
            get
            {
                return _otherMails;
            }
            set
            {
                _otherMails = value;
            }
        }


        /// <summary>
        /// A single string rather than a list. The DisablePasswordExpiration and
        /// DisableStrongPassword constants above are values expected to appear in it, and it is
        /// null when the payload omits passwordPolicies.
        /// </summary>
        private string _passwordPolicies;
        [DataMember(Name = "passwordPolicies")]
        public string PasswordPolicies
        {
            get
            {
                return _passwordPolicies;
            }
            set
            {
                _passwordPolicies = value;
            }
        }


        private string _officeLocation;
        [DataMember(Name = "officeLocation")]
        public string OfficeLocation
        {
            get
            {
                return _officeLocation;
            }
            set
            {
                _officeLocation = value;
            }
        }


        private string _postalCode;
        [DataMember(Name = "postalCode")]
        public string PostalCode
        {
            get
            {
                return _postalCode;
            }
            set
            {
                _postalCode = value;
            }
        }


        private string _preferredLanguage;
        [DataMember(Name = "preferredLanguage")]
        public string PreferredLanguage
        {
            get
            {
                return _preferredLanguage;
            }
            set
            {
                _preferredLanguage = value;
            }
        }


        /// <summary>
        /// Separate from AssignedPlans, with its own element type. The assigned-plan constants
        /// above do not refer to these entries.
        /// </summary>
        private List<MsGraphProvisionedPlan> _provisionedPlans;

        [DataMember(Name = "provisionedPlans")]
        public List<MsGraphProvisionedPlan> ProvisionedPlans
        {
            get
            {
                return _provisionedPlans;
            }
            set
            {
                _provisionedPlans = value;
            }
        }


        /// <summary>
        /// Stored as received, with no parsing of any prefix or address part, and null when absent.
        /// </summary>
        private List<string> _proxyAddresses;
        [DataMember(Name = "proxyAddresses")]
        public List<string> ProxyAddresses
        {
            get
            {
                return _proxyAddresses;
            }
            set
            {
                _proxyAddresses = value;
            }
        }


        /// <summary>
        /// Nullable flag: null, true and false are three distinct states after deserialization.
        /// </summary>
        private bool? _showInAddressList;
        [DataMember(Name = "showInAddressList")]
        public bool? ShowInAddressList
        {
            get
            {
                return _showInAddressList;
            }
            set
            {
                _showInAddressList = value;
            }
        }


        private string _state;
        [DataMember(Name = "state")]
        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }


        private string _streetAddress;
        [DataMember(Name = "streetAddress")]
        public string StreetAddress
        {
            get
            {
                return _streetAddress;
            }
            set
            {
                _streetAddress = value;
            }
        }


        private string _surname;
        [DataMember(Name = "surname")]
        public string Surname
        {
            get
            {
                return _surname;
            }
            set
            {
                _surname = value;
            }
        }


        private string _usageLocation;
        [DataMember(Name = "usageLocation")]
        public string UsageLocation
        {
            get
            {
                return _usageLocation;
            }
            set
            {
                _usageLocation = value;
            }
        }


        /// <summary>
        /// Free text with no fixed set of allowed values enforced here.
        /// </summary>
        private string _userType;
        [DataMember(Name = "userType")]
        public string UserType
        {
            get
            {
                return _userType;
            }
            set
            {
                _userType = value;
            }
        }


        /// <summary>
        /// Raw date-time text like the other DateTime-named members. Nothing converts time zones or
        /// checks the format.
        /// </summary>
        private string _lastPasswordChangeDateTime;
        [DataMember(Name = "lastPasswordChangeDateTime")]
        public string LastPasswordChangeDateTime
        {
            get
            {
                return _lastPasswordChangeDateTime;
            }
            set
            {
                _lastPasswordChangeDateTime = value;
            }
        }


        /// <summary>
        /// Same raw-string handling as LastPasswordChangeDateTime. Nothing here sets it, so it
        /// holds only what the payload supplied.
        /// </summary>
        private string _createdDateTime;
        [DataMember(Name = "createdDateTime")]
        public string CreatedDateTime
        {
            get
            {
                return _createdDateTime;
            }
            set
            {
                _createdDateTime = value;
            }
        }


        /// <summary>
        /// Paired with ExternalUserStateChangeDateTime below, but nothing here keeps the two
        /// consistent. Each is set independently from the payload.
        /// </summary>
        private string _externalUserState;
        [DataMember(Name = "externalUserState")]
        public string ExternalUserState
        {
            get
            {
                return _externalUserState;
            }
            set
            {
                _externalUserState = value;
            }
        }


        private string _externalUserStateChangeDateTime;
        [DataMember(Name = "externalUserStateChangeDateTime")]
        public string ExternalUserStateChangeDateTime
        {
            get
            {
                return _externalUserStateChangeDateTime;
            }
            set
            {
                _externalUserStateChangeDateTime = value;
            }
        }


        /// <summary>
        /// Nullable, so a missing isResourceAccount is null rather than false.
        /// </summary>
        private bool? _isResourceAccount;
        [DataMember(Name = "isResourceAccount")]
        public bool? IsResourceAccount
        {
            get
            {
                return _isResourceAccount;
            }
            set
            {
                _isResourceAccount = value;
            }
        }


        /// <summary>
        /// List of per-assignment state objects, separate from AssignedLicenses. It is null when
        /// absent and not merged with the licenses list.
        /// </summary>
        private List<MsGraphLicenseAssignmentState> _licenseAssignmentStates;
        [DataMember(Name = "licenseAssignmentStates")]
        public List<MsGraphLicenseAssignmentState> LicenseAssignmentStates
        {
            get
            {
                return _licenseAssignmentStates;
            }
            set
            {
                _licenseAssignmentStates = value;
            }
        }

        /// <summary>
        /// Date-time kept as text. Code that compares it with token issue times must parse it
        /// first.
        /// </summary>
        private string _refreshTokensValidFromDateTime;
        [DataMember(Name = "refreshTokensValidFromDateTime")]
        public string RefreshTokensValidFromDateTime
        {
            get
            {
                return _refreshTokensValidFromDateTime;
            }
            set
            {
                _refreshTokensValidFromDateTime = value;
            }
        }


        /// <summary>
        /// Last data member in the contract, again a raw date-time string that is null when the
        /// payload omits it.
        /// </summary>
        private string _signInSessionsValidFromDateTime;
        [DataMember(Name = "signInSessionsValidFromDateTime")]
        public string SignInSessionsValidFromDateTime
        {
            get
            {
                return _signInSessionsValidFromDateTime;
            }
            set
            {
                _signInSessionsValidFromDateTime = value;
            }
        }
        #endregion
    }
}
