using System.Runtime.Serialization;

namespace Ellavan.DDC.API
{
    /// <summary>
    /// One page of documents with the paging reference and the index-rebuild stamp to send back
    /// (written from its callers: ApiAccessor, DataClassificationApiDataReader, CommandHandler).
    /// </summary>
    [DataContract]
    public class IxdevoDocuments
    {
        [DataMember(Name = "documents")]
        public IxdevoDocument[] Documents { get; set; }

        [DataMember(Name = "pagingReference")]
        public long PagingReference { get; set; }

        [DataMember(Name = "lastDatabaseIndexRebuild")]
        public string LastDatabaseIndexRebuild { get; set; }

        [DataMember(Name = "databaseRebuiltSinceLastRequest")]
        public bool DatabaseRebuiltSinceLastRequest { get; set; }
    }
}
