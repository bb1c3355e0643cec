/*
 * Delta entry that counts as deleted only when "@removed" is present and carries a non-empty
 * reason.
 */
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;

namespace Ellavan.Common.MicrosoftGraph
{
    [DataContract]
    public class MsGraphExpandedObject : MsGraphObject
    {
        [DataMember(Name = "@removed", EmitDefaultValue = false)]
        public RemovedReason Removed { get; set; }

        public bool IsDeleted => Removed != null && !string.IsNullOrEmpty(Removed.Reason);
    }
}
