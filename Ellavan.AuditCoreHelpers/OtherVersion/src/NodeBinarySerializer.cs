/*
 * Adapts the AuditCore binary node serializer to a stream. Serialize writes the blob size followed
 * by the blob bytes; Deserialize reads that length as a four-byte unsigned integer, then reads
 * that many bytes and rebuilds the node. Both sides rely on this same framing.
 */
using System.IO;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Ellavan.Common.Services.IO;

namespace Ellavan.AuditCoreHelpers
{
    public class NodeBinarySerializer : ISerializer<IACNode>
    {
        //-----------------------------------------------------------------------------
        IACNodeSerializer ns = ACNodeFactory.MakeSerializer( NodeSerializationFormat.Binary );

        //-----------------------------------------------------------------------------
        public void Serialize( System.IO.Stream stream, IACNode obj )
        {
            // The blob is built with the compressible-mask option, and Deserialize pairs it with
            // the Compress option when rebuilding the node.
            IACBlob agrBlob = ns.Serialize( obj, NodeSerializationOpts.SerializeCompressibleMask, true );
            using ( BinaryWriter bw = new BinaryWriter( stream ) )
            {
                bw.Write( agrBlob.GetSize() );
                bw.Write( agrBlob.GetData() );
            }
        }

        //-----------------------------------------------------------------------------
        public IACNode Deserialize( System.IO.Stream stream )
        {
            using ( IACNodeDeserializer nd = ACNodeFactory.MakeDeserializer( NodeSerializationFormat.Binary ) )
            using ( BinaryReader br = new BinaryReader( stream ) )
            {
                uint datasize= br.ReadUInt32();
                // If the stream ends early, ReadBytes returns fewer bytes than the prefix says,
                // and those bytes are passed to the deserializer as they are.
                byte[] data = br.ReadBytes( (int)datasize );
                return nd.DeserializeNode( data, NodeDeSerializationOpts.Compress );
            }
        }
        //-----------------------------------------------------------------------------
    }
}
