using System.Runtime.Serialization;

namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
    /// <summary>
    /// Serialized through DataContract, so only the two DataMember properties travel; the private
    /// setters are filled by the serializer on read.
    /// </summary>
    [DataContract]
    internal sealed class Token
    {
        [DataMember]
        public string LastIndexRebuildTs { get; private set; }
        [DataMember]
        public string PagingReference { get; private set; }
        /// <summary>No rebuild seen and no paging reference yet: reading starts at the first page.</summary>
        public Token()
        {
        }

        public Token(string lastIndexRebuildTs, string pagingReference)
        {
            LastIndexRebuildTs = lastIndexRebuildTs;
            PagingReference = pagingReference;
        }
    }
}
