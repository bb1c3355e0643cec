/*
 * Defines two data-contract models for directory data. One is a tenant record holding address,
 * contact lists, plans and domains. The other is a Url object whose string is split into tenant,
 * resource, object id and object type segments. TenantDetail keeps each serialized member in a
 * private field behind a plain property, and derives its organization detail from the verified
 * domains. Url parses lazily: the first read of any of its four segment properties runs one parse
 * that fills all four cached fields at once.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    /// <summary>
    /// Every member is optional, so any member missing from the payload is left null, including the
    /// lists.
    /// </summary>
    [DataContract]
    public class TenantDetail : GraphObject, IOrganization
    {
        #region private data members

        private string _city;
        private string _country;
        private string _countryLetterCode;
        private string _displayName;
        private string _postalCode;
        private string _preferredLanguage;
        private string _street;
        private string _state;
        private string _telephoneNumber;
        private string _companyLastDirSyncTime;
        private bool? _dirSyncEnabled;
        private List<string> _securityComplianceNotificationMails;
        private List<string> _securityComplianceNotificationPhones;
        private List<string> _technicalNotificationMails;
        private List<string> _marketingNotificationEmails;
        private List<ProvisionedPlan> _provisionedPlans;
        private List<ProvisioningError> _provisioningErrors;
        private List<VerifiedDomain> _verifiedDomains;
        private List<AssignedPlan> _assignedPlans;

        #endregion private data members

        #region public APIs

        /// <summary>
        /// The path has no per-object segment, so every instance reports the same relative path.
        /// </summary>
        public override string RelativePath => $"/tenantDetails";

        /// <summary>
        /// Returns the name of the single verified domain whose initial flag is true, or null when
        /// verifiedDomains is null or no domain is flagged.
        /// </summary>
        public string GetOrganizationDetails()
        {
            // A null initial flag counts as false. SingleOrDefault throws
            // InvalidOperationException if two or more domains are flagged. For example, domains a
            // (initial null) and b (initial true) yield "b".
            return verifiedDomains?.SingleOrDefault(x => (x.initial.HasValue ? x.initial.Value : false))?.name;
        }

        #endregion public APIs
   
        #region public properties

        [DataMember(IsRequired = false)]
        public string city { get => this._city; set => this._city = value; }
        [DataMember(IsRequired = false)]
        public string country { get => this._country; set => this._country = value; }
        [DataMember(IsRequired = false)]
        public string countryLetterCode { get => this._countryLetterCode; set => this._countryLetterCode = value; }
        [DataMember(IsRequired = false)]
        public string displayName { get => this._displayName; set => this._displayName = value; }
        [DataMember(IsRequired = false)]
        public string postalCode { get => this._postalCode; set => this._postalCode = value; }
        [DataMember(IsRequired = false)]
        public string preferredLanguage { get => this._preferredLanguage; set => this._preferredLanguage = value; }
        [DataMember(IsRequired = false)]
        public string street { get => this._street; set => this._street = value; }
        [DataMember(IsRequired = false)]
        public string state { get => this._state; set => this._state = value; }
        [DataMember(IsRequired = false)]
        public string telephoneNumber { get => this._telephoneNumber; set => this._telephoneNumber = value; }
        [DataMember(IsRequired = false)]
        public string companyLastDirSyncTime { get => this._companyLastDirSyncTime; set => this._companyLastDirSyncTime = value; }
        [DataMember(IsRequired = false)]
        public bool? dirSyncEnabled { get => this._dirSyncEnabled; set => this._dirSyncEnabled = value; }
        [DataMember(IsRequired = false)]
        public List<string> securityComplianceNotificationMails { get => this._securityComplianceNotificationMails; set => this._securityComplianceNotificationMails = value; }
        [DataMember(IsRequired = false)]
        public List<string> securityComplianceNotificationPhones { get => this._securityComplianceNotificationPhones; set => this._securityComplianceNotificationPhones = value; }
        [DataMember(IsRequired = false)]
        public List<string> technicalNotificationMails { get => this._technicalNotificationMails; set => this._technicalNotificationMails = value; }
        [DataMember(IsRequired = false)]
        public List<string> marketingNotificationEmails { get => this._marketingNotificationEmails; set => this._marketingNotificationEmails = value; }
        [DataMember(IsRequired = false)]
        public List<ProvisionedPlan> provisionedPlans { get => this._provisionedPlans; set => this._provisionedPlans = value; }
        [DataMember(IsRequired = false)]
        public List<ProvisioningError> provisioningErrors { get => this._provisioningErrors; set => this._provisioningErrors = value; }
        [DataMember(IsRequired = false)]
        public List<VerifiedDomain> verifiedDomains { get => this._verifiedDomains; set => this._verifiedDomains = value; }
        [DataMember(IsRequired = false)]
        public List<AssignedPlan> assignedPlans { get => this._assignedPlans; set => this._assignedPlans = value; }

        #endregion public properties
    }

    [DataContract()]
    public class Url : GraphObject
    {
        #region private data members

        private string _url;

        #endregion private data members

        #region public APIs

        /// <summary>
        /// A Url has no relative path of its own, unlike TenantDetail.
        /// </summary>
        public override string RelativePath => null;

        #endregion public APIs

        #region public properties

        [DataMember(IsRequired = false)]
        public string url
        {
            get
            {
                return _url;
            }
            // Only this type, derived types or the serializer can assign the value.
            protected set
            {
                _url = value;
            }
        }

        /// <summary>
        /// These segment caches start null, meaning not yet parsed. After one parse none of them is
        /// null again, so a later change to url is not reflected.
        /// </summary>
        private string _tenant;
        private string _resource;
        private string _objectId;
        private string _objectType;


        private void ProccessUrlParams()
        {
            // Resetting all four to empty first guarantees that every early return leaves no field
            // null. This stops the other getters from triggering a second parse.
            _tenant = string.Empty;
            _resource = string.Empty;
            _objectId = string.Empty;
            _objectType = string.Empty;

            var urlRest = url;

            int idx = urlRest.LastIndexOf("/");
            if (idx == -1)
                return;

            _objectType = urlRest.Substring(idx + 1);
            // Cuts off the consumed segment and its slash, so the next LastIndexOf finds the
            // separator before it.
            urlRest = urlRest.Substring(0, idx);

            idx = urlRest.LastIndexOf("/");
            if (idx == -1)
                return;

            _objectId = urlRest.Substring(idx + 1);
            urlRest = urlRest.Substring(0, idx);

            idx = urlRest.LastIndexOf("/");
            if (idx == -1)
                return;

            _resource = urlRest.Substring(idx + 1);
            urlRest = urlRest.Substring(0, idx);

            idx = urlRest.LastIndexOf("/");
            if (idx == -1)
                return;

            // The tenant is the fourth segment from the end. Anything before it, such as scheme
            // and host, is ignored.
            _tenant = urlRest.Substring(idx + 1);
        }

        public string Tenant
        {
            get
            {
                // A null field means no parse has run yet. The parse also fills the other three
                // segments, so their getters skip it afterward.
                if (_tenant == null)
                {
                    ProccessUrlParams();
                }

                return _tenant;
            }
        }

        public string Resource
        {
            get
            {
                if (_resource == null)
                {
                    ProccessUrlParams();
                }

                return _resource;
            }
        }

        public string ObjectIdInternal
        {
            get
            {
                if (_objectId == null)
                {
                    ProccessUrlParams();
                }

                return _objectId;
            }
        }

        /// <summary>
        /// The object type is the final path segment, the first one the parse extracts.
        /// </summary>
        public string ObjectTypeInternal
        {
            get
            {
                if (_objectType == null)
                {
                    ProccessUrlParams();
                }

                return _objectType;
            }
        }

        #endregion public properties
    }
}
