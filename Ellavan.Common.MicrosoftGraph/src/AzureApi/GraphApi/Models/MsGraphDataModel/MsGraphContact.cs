/*
 * Describes a contact as a set of nullable members whose serialized names come from DataMember
 * attributes. The id and the reflection helpers come from MsGraphObject, so
 * GetDataMemberPropertyValues yields a name-to-text map of whichever of these members are
 * non-null. RelativePath is overridden to give this type its own path value in place of the base
 * value.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel
{
    /// <summary>
    /// Marked for both the runtime serializer and the data contract serializer; only members that
    /// carry DataMember take part in the data contract form.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MsGraphContact : MsGraphObject, IGraphContact, IGraphObject
    {
        private string companyName;

        private string department;

        private string displayName;

        private string givenName;

        private string jobTitleValue;

        private string mail;

        private string mailNickname;

        private string onPremisesLastSyncDateTime;

        private bool? onPremisesSyncEnabled;

        private string surname;

        /// <summary>
        /// Replaces the base value, which is always null. The text comes from p.cg with a fixed key
        /// and is computed again on each read.
        /// </summary>
        public override string RelativePath => global::p.cg(1955788893);

        [DataMember(Name = "companyName")]
        public string CompanyName
        {
            get
            {
                return companyName;
            }
            set
            {
                companyName = value;
            }
        }

        [DataMember(Name = "department")]
        public string Department
        {
            get
            {
                return department;
            }
            set
            {
                department = value;
            }
        }

        [DataMember(Name = "displayName")]
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        [DataMember(Name = "givenName")]
        public string GivenName
        {
            get
            {
                return givenName;
            }
            set
            {
                givenName = value;
            }
        }

        /// <summary>
        /// The property name starts in lowercase and its backing field is jobTitleValue. Callers
        /// and reflection see the name jobTitle, while the serialized name is set by the attribute.
        /// </summary>
        [DataMember(Name = "jobTitle")]
        public string jobTitle
        {
            get
            {
                return jobTitleValue;
            }
            set
            {
                jobTitleValue = value;
            }
        }

        [DataMember(Name = "mail")]
        public string Mail
        {
            get
            {
                return mail;
            }
            set
            {
                mail = value;
            }
        }

        [DataMember(Name = "mailNickname")]
        public string MailNickname
        {
            get
            {
                return mailNickname;
            }
            set
            {
                mailNickname = value;
            }
        }

        /// <summary>
        /// Kept as text, so no parsing or time-zone conversion happens on read or write.
        /// DateTimeHelper.TryParseUtc can turn it into a DateTime only if it matches that helper's
        /// format.
        /// </summary>
        [DataMember(Name = "onPremisesLastSyncDateTime")]
        public string OnPremisesLastSyncDateTime
        {
            get
            {
                return onPremisesLastSyncDateTime;
            }
            set
            {
                onPremisesLastSyncDateTime = value;
            }
        }

        /// <summary>
        /// Nullable, so a missing value stays null and is left out of GetDataMemberPropertyValues.
        /// A set value appears there as True or False.
        /// </summary>
        [DataMember(Name = "onPremisesSyncEnabled")]
        public bool? OnPremisesSyncEnabled
        {
            get
            {
                return onPremisesSyncEnabled;
            }
            set
            {
                onPremisesSyncEnabled = value;
            }
        }

        [DataMember(Name = "surname")]
        public string Surname
        {
            get
            {
                return surname;
            }
            set
            {
                surname = value;
            }
        }
    }
}
