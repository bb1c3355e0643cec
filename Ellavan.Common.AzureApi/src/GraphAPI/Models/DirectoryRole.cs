/*
 * Models a directory role as a data contract whose lowercase property names are themselves the
 * wire names. The constructor sets ObjectType to the class name, and RelativePath gives the
 * directoryRoles collection path.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DirectoryRole : GraphObject
    {
        #region Private Fields

        /// <summary>
        /// Both flags are bool? so an omitted isSystem or roleDisabled is null rather than false.
        /// </summary>
        private bool? _isSystem;
        private bool? _roleDisabled;
        private string _description;
        private string _displayName;
        /// <summary>
        /// Stored as an opaque string; nothing here links it to a DirectoryRoleTemplate instance.
        /// </summary>
        private string _roleTemplateId;

        #endregion

        #region Constructor

        public DirectoryRole()
        {
            // nameof yields "DirectoryRole", so the value follows the class name on rename.
            ObjectType = nameof(DirectoryRole);
        }

        #endregion

        #region GraphObject Members

        public override string RelativePath
        {
            get
            {
                return "/directoryRoles";
            }
        }

        #endregion

        #region Public Properties

        [DataMember(IsRequired = false)]
        public string description { get => _description; set => _description = value; }

        [DataMember(IsRequired = false)]
        public string displayName { get => _displayName; set => _displayName = value; }

        [DataMember(IsRequired = false)]
        public bool? isSystem { get => _isSystem; set => _isSystem = value; }

        [DataMember(IsRequired = false)]
        public bool? roleDisabled { get => _roleDisabled; set => _roleDisabled = value; }

        [DataMember(IsRequired = false)]
        public string roleTemplateId { get => _roleTemplateId; set => _roleTemplateId = value; }

        #endregion

    }
}
