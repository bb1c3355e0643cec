/*
 * Models a directory contact whose PascalCase properties are mapped to camelCase wire names
 * through each DataMember Name, so the C# name and the serialized name differ. It derives from
 * GraphObject, implements IGraphContact, and points RelativePath at the contacts collection. No
 * constructor is declared, so ObjectType keeps whatever value GraphObject gives it. Unlike the
 * other models here it is also marked Serializable, which lets field-based serializers work on its
 * private backing fields.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Ellavan.Common.AzureApi.Common;

    /// <summary>
    /// Represents a Microsoft Graph Contact.
    /// </summary>
    [DataContract]
    [Serializable()]
    public class Contact : GraphObject, IGraphContact
    {
        #region Private Fields

        /// <summary>
        /// Backs Upn, yet that property is serialized under the name "mail", so incoming mail
        /// values land here and changing the DataMember Name would change which key fills it.
        /// </summary>
        private string _Upn;
        private string _City;
        private string _CompanyName;
        private string _Country;
        private string _Department;
        /// <summary>
        /// Nullable so an absent dirSyncEnabled stays null instead of reading as false.
        /// </summary>
        private bool? _DirSyncEnabled;
        private string _DisplayName;
        private string _FacsimileTelephoneNumber;
        private string _GivenName;
        private string _JobTitle;
        /// <summary>
        /// Kept as a raw string; no timestamp parsing or validation is done.
        /// </summary>
        private string _LastDirSyncTime;
        private string _MailNickname;
        private string _Mobile;
        private string _PhysicalDeliveryOfficeName;
        private string _PostalCode;
        /// <summary>
        /// Not initialized, so ProxyAddresses is null rather than an empty list when the payload
        /// omits it; callers must check before iterating.
        /// </summary>
        private List<String> _ProxyAddresses;
        private string _SipProxyAddress;
        private string _State;
        private string _StreetAddress;
        private string _Surname;
        private string _TelephoneNumber;

        #endregion

        #region Public Properties

        public override string RelativePath
        {
            get
            {
                // Relative segment only, with a leading slash; joining it to a base address
                // happens outside this class.
                return "/contacts";
            }
        }

        /// <summary>
        /// The DataMember Name, not the property name, decides the wire key: Upn reads and writes
        /// "mail".
        /// </summary>
        [DataMember(Name = "mail")]
        public string Upn { get => _Upn; set => _Upn = value; }

        /// <summary>
        /// None of these members sets IsRequired, so each keeps the default of false and a missing
        /// key leaves its field null.
        /// </summary>
        [DataMember(Name = "city")]
        public string City { get => _City; set => _City = value; }

        [DataMember(Name = "companyName")]
        public string CompanyName { get => _CompanyName; set => _CompanyName = value; }

        [DataMember(Name = "country")]
        public string Country { get => _Country; set => _Country = value; }

        [DataMember(Name = "department")]
        public string Department { get => _Department; set => _Department = value; }

        [DataMember(Name = "dirSyncEnabled")]
        public bool? DirSyncEnabled { get => _DirSyncEnabled; set => _DirSyncEnabled = value; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get => _DisplayName; set => _DisplayName = value; }

        [DataMember(Name = "facsimileTelephoneNumber")]
        public string FacsimileTelephoneNumber { get => _FacsimileTelephoneNumber; set => _FacsimileTelephoneNumber = value; }

        [DataMember(Name = "givenName")]
        public string GivenName { get => _GivenName; set => _GivenName = value; }

        [DataMember(Name = "jobTitle")]
        public string JobTitle { get => _JobTitle; set => _JobTitle = value; }

        [DataMember(Name = "lastDirSyncTime")]
        public string LastDirSyncTime { get => _LastDirSyncTime; set => _LastDirSyncTime = value; }

        [DataMember(Name = "mailNickname")]
        public string MailNickname { get => _MailNickname; set => _MailNickname = value; }

        [DataMember(Name = "mobile")]
        public string Mobile { get => _Mobile; set => _Mobile = value; }

        [DataMember(Name = "physicalDeliveryOfficeName")]
        public string PhysicalDeliveryOfficeName { get => _PhysicalDeliveryOfficeName; set => _PhysicalDeliveryOfficeName = value; }

        [DataMember(Name = "postalCode")]
        public string PostalCode { get => _PostalCode; set => _PostalCode = value; }

        /// <summary>
        /// The setter stores the given list reference as is, so later changes to that list show
        /// through this property.
        /// </summary>
        [DataMember(Name = "proxyAddresses")]
        public List<String> ProxyAddresses { get => _ProxyAddresses; set => _ProxyAddresses = value; }

        [DataMember(Name = "sipProxyAddress")]
        public string SipProxyAddress { get => _SipProxyAddress; set => _SipProxyAddress = value; }

        [DataMember(Name = "state")]
        public string State { get => _State; set => _State = value; }

        [DataMember(Name = "streetAddress")]
        public string StreetAddress { get => _StreetAddress; set => _StreetAddress = value; }

        [DataMember(Name = "surname")]
        public string Surname { get => _Surname; set => _Surname = value; }

        [DataMember(Name = "telephoneNumber")]
        public string TelephoneNumber { get => _TelephoneNumber; set => _TelephoneNumber = value; }

        #endregion
    }
}
