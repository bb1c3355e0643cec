/*
 * Models a directory role template with two optional string members mapped to camelCase wire
 * names. The constructor stamps ObjectType with the class name and RelativePath names the
 * directoryRoleTemplates collection.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    using System.Runtime.Serialization;

    using Ellavan.Common.AzureApi.Common;

    /// <summary>
    /// Represents a Microsoft Graph Directory Role Template.
    /// </summary>
    [DataContract]
    public class DirectoryRoleTemplate : GraphObject, IGraphDirectoryRoleTemplate
    {
        #region Private Fields

        private string _Description;
        private string _DisplayName;

        #endregion

        #region Constructor

        public DirectoryRoleTemplate()
        {
            ObjectType = nameof(DirectoryRoleTemplate);
        }

        #endregion

        #region Public Properties

        public override string RelativePath
        {
            get
            {
                return "/directoryRoleTemplates";
            }
        }

        /// <summary>
        /// IsRequired = false is stated explicitly but matches the default, so omitting description
        /// or displayName simply leaves that property null.
        /// </summary>
        [DataMember(Name = "description", IsRequired = false)]
        public string Description { get => _Description; set => _Description = value; }

        [DataMember(Name = "displayName", IsRequired = false)]
        public string DisplayName { get => _DisplayName; set => _DisplayName = value; }

        #endregion
    }
}
