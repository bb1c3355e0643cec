/*
 * Data contract for an application role, serialized and read by DataContractJsonSerializer. The
 * JSON member names match the property names exactly, because no DataMember sets a Name.
 */
using System.Runtime.Serialization;
namespace Ellavan.Common.AzureApi.GraphAPI.Models
{
    /// <summary>
    /// Under DataContract, only members marked DataMember are serialized. The backing fields are
    /// left out.
    /// </summary>
    [DataContract]
    public class AppRole {

        private string[] allowedMemberTypesField;

        private string descriptionField;

        private string displayNameField;

        private string idField;

        private bool isEnabledField;

        private string valueField;

        /// <summary>
        /// Stays null when the JSON has no such member, because it is not required.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string[] allowedMemberTypes {
            get {
                return this.allowedMemberTypesField;
            }
            set {
                this.allowedMemberTypesField = value;
            }
        }

        [DataMember(IsRequired = false)]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [DataMember(IsRequired = false)]
        public string displayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }

        /// <summary>
        /// The only required member. Reading JSON that has no "id" throws a SerializationException
        /// instead of leaving the value null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <summary>
        /// When the member is absent, the bool keeps its default of false, so a missing value and
        /// an explicit false read the same.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool isEnabled {
            get {
                return this.isEnabledField;
            }
            set {
                this.isEnabledField = value;
            }
        }

        [DataMember(IsRequired = false)]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
