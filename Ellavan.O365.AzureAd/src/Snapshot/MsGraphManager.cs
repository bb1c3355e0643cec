// Lost from the tree; written from its caller (UserConverter): an entry of a user's stored manager
// list, a Microsoft Graph directory object read for its id.
using System.Runtime.Serialization;

namespace Ellavan.O365.AzureAd.Snapshot
{
    [DataContract]
    public class MsGraphManager
    {
        [DataMember(Name = "id")]
        public string ObjectId { get; set; }
    }
}
