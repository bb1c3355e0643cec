/*
 * Describes one app role assignment as a data contract whose lowercase property names are also the
 * serialized member names, since no DataMember sets a Name. Every member is optional, so a payload
 * that lacks any of them still loads and leaves that property null. The constructor stamps
 * ObjectType with the class name, and RelativePath yields no path of its own.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    [DataContract]
    public class AppRoleAssignment : GraphObject
    {
        #region Private Fields

        private string _creationTimestamp;
        private string _deletionTimestamp;
        private string _id;
        private string _principalDisplayName;
        private string _principalId;
        private string _principalType;
        private string _resourceDisplayName;
        private string _resourceId;

        #endregion

        #region Constructor

        public AppRoleAssignment()
        {
            // nameof gives the literal "AppRoleAssignment", so renaming the class also changes the
            // value written to ObjectType.
            ObjectType = nameof(AppRoleAssignment);
        }

        #endregion

        #region GraphObject Members

        public override string RelativePath
        {
            get
            {
                // Returns null rather than a collection path, so any code that builds a request
                // address from RelativePath gets nothing for this type.
                return null;
            }
        }

        #endregion

        #region Public Properties

        [DataMember(IsRequired = false)]
        public string creationTimestamp { get => _creationTimestamp; set => _creationTimestamp = value; }

        [DataMember(IsRequired = false)]
        public string deletionTimestamp { get => _deletionTimestamp; set => _deletionTimestamp = value; }

        [DataMember(IsRequired = false)]
        public string id { get => _id; set => _id = value; }

        [DataMember(IsRequired = false)]
        public string principalDisplayName { get => _principalDisplayName; set => _principalDisplayName = value; }

        [DataMember(IsRequired = false)]
        public string principalId { get => _principalId; set => _principalId = value; }

        [DataMember(IsRequired = false)]
        public string principalType { get => _principalType; set => _principalType = value; }

        [DataMember(IsRequired = false)]
        public string resourceDisplayName { get => _resourceDisplayName; set => _resourceDisplayName = value; }

        [DataMember(IsRequired = false)]
        public string resourceId { get => _resourceId; set => _resourceId = value; }

        #endregion
    }
}
