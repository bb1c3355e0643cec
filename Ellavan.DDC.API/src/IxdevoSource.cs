using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// One classification source as the service lists it (written from its callers: ApiAccessor,
    /// DataClassificationApiDataReader, the transport's AuditTreeBuilder).
    /// </summary>
    [DataContract]
    public class IxdevoSource
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "typeId")]
        public int TypeId { get; set; }

        [DataMember(Name = "objectId")]
        public string ObjectId { get; set; }
    }
}
