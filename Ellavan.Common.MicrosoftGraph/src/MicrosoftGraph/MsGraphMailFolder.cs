// Added: missing from the tree; written from its caller (102's MailboxFolderCollector): a mail folder
// as Microsoft Graph lists it (users/{id}/mailFolders), with its single-value extended properties.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphMailFolder : MsGraphObject
    {
        public override string RelativePath => "mailFolders";

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        [DataMember(Name = "parentFolderId")]
        public string ParentFolderId { get; set; }

        [DataMember(Name = "childFolderCount")]
        public int ChildFolderCount { get; set; }

        [DataMember(Name = "unreadItemCount")]
        public int UnreadItemCount { get; set; }

        [DataMember(Name = "totalItemCount")]
        public int TotalItemCount { get; set; }

        [DataMember(Name = "wellKnownName")]
        public string WellKnownName { get; set; }

        /// <summary>Empty when the folder was read without $expand of the extended properties.</summary>
        [DataMember(Name = "singleValueExtendedProperties")]
        public List<ExtendedProperty> Properties { get; set; } = new List<ExtendedProperty>();
    }
}
