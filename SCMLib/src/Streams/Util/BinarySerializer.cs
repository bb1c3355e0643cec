namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Class to serialize objects in a binary format
    /// </summary>
    /// <typeparam name="T">Type of object to be serialized</typeparam>
    public class BinarySerializer< T > :
        IBinarySerializer< T >, IBinaryProvider< T >
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinarySerializer< T >"/> class.
        /// </summary>
        public BinarySerializer()
        {
            // The fixed date pattern keeps DateTime values in day/month order with seven fraction
            // digits and the offset, so written bytes read back the same; both sides must use this
            // format.
            System.Runtime.Serialization.Json.DataContractJsonSerializer jsonSerializer =
                new System.Runtime.Serialization.Json.DataContractJsonSerializer(
                    typeof( T ),
                    new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings()
                    {
                        DateTimeFormat = new System.Runtime.Serialization.DateTimeFormat( "dd/MM/yyyy HH:mm:ss.fffffffzzz")
                    } );
            // One serializer instance is kept and reused for all calls.
            m_jsonSerializer = jsonSerializer;
        }

        /// <summary>
        /// Serializes passed object into byte array in binary format
        /// </summary>
        /// <param name="obj">Object to be serialized</param>
        /// <returns>Object in a binary representation</returns>
        public virtual System.Byte[] ToByteArray( T obj )
        {
            // Output is JSON text bytes despite the class name.
            using( var stream = new System.IO.MemoryStream() )
            {
                m_jsonSerializer.WriteObject( stream, obj );
                // ToArray copies the written bytes before the stream is disposed.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the object from the byte array in binary format
        /// </summary>
        /// <param name="stream">Stream in binary format to read from</param>
        /// <returns>Object of the type T that was read from the byte array</returns>
        public virtual System.Collections.Generic.IEnumerable< T > ReadFromStream( System.IO.Stream stream )
        {
            // Reads exactly one object per call; callers loop until an empty sequence.
            try
            {
                // Result is a one-element sequence; a JSON null is returned as one null element,
                // not as empty.
                return SingleSequence( ( T )m_jsonSerializer.ReadObject( stream ) );
            }
            // If end of the stream is reached
            // Seems like Microsoft is using SerializationException to indicate end of the stream.
            // It's kind confusing because "Serialization" process means converting object to stream, so does not imply that
            // in this situation it couldn't be misled with problem of converting object from stream.
            // But such situation is still better than returning null as it was previously when actual exception was hidden.
            catch( System.Runtime.Serialization.SerializationException )
            {
                // Any SerializationException, including malformed data, is treated as end of
                // stream and yields an empty sequence.
                return EmptySequence< T >();
            }
        }

        /// <summary>
        /// Creates a sequence without elements
        /// </summary>
        /// <typeparam name="TResult">Type of the elements</typeparam>
        /// <returns>Empty sequence</returns>
        private static System.Collections.Generic.IEnumerable< TResult > EmptySequence< TResult >()
        {
            // A new array each call; callers get an empty sequence, never null.
            return new TResult[ 0 ];
        }

        /// <summary>
        /// Creates a sequence holding the single given element
        /// </summary>
        /// <typeparam name="TResult">Type of the element</typeparam>
        /// <param name="item">The element</param>
        /// <returns>Sequence of one element</returns>
        private static System.Collections.Generic.IEnumerable< TResult > SingleSequence< TResult >( TResult item )
        {
            return new TResult[] { item };
        }

        /// <summary>
        /// The underlying JSON serializer.
        /// </summary>
        private System.Runtime.Serialization.Json.DataContractJsonSerializer m_jsonSerializer;
    }
}
