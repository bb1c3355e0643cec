using System;

namespace Ellavan.ADA.Common.IO.Serialization
{
    /// <summary>
    /// Declares Serielization Entity Manager interface for custom binary serialiation.
    /// Entity Manager stores objects file offsets, mostly for object cicular references support.
    /// GraphBinarySerializer can be configured to use or overload Entity manager to control 
    /// how graphs will be serialized.
    /// </summary>
    public interface ISerializeEntityStorage :IDisposable
    {
        void Initialize();
        /// <summary>
        /// Records the file offset of an object id together with its type id; GetObjPos returns the
        /// offset later.
        /// </summary>
        void PutObjPos(int id, int type, long pos);
        long GetObjPos(int id);  
        int Count {get;}
        void PrepareRead();      
        /// <summary>
        /// To iterate by type, start here and then pass each returned id to GetNextObjectIDOfType
        /// as prevId.
        /// </summary>
        int GetFirstObjectIDOfType(int typeId);
        int GetNextObjectIDOfType(int prevId, int typeId);
    }


    /// <summary>
    /// Sequential values 0 to 4 with the null marker at zero; keep them stable for data already
    /// written.
    /// </summary>
    public enum ObjValMask
    {
        omvNull = 0,
        ovmPrimitive = 1,
        omvObj = 2,
        omvArr = 3,
        omvRef = 4,
    }




    /// <summary>
    /// Primitive types that supported by internal binary serializer
    /// </summary>
    public enum InternalPrimitiveTypeE
    {
        /// <summary>
        /// Invalid is zero, so a default-initialized value names no real type.
        /// </summary>
        Invalid,
        Boolean,
        Byte,
        Char,
        Currency,
        Decimal,
        Double,
        Int16,
        Int32,
        Int64,
        SByte,
        Single,
        TimeSpan,
        DateTime,
        UInt16,
        UInt32,
        UInt64,
        Null,
        String
    }



    /// <summary>
    /// Values are implicit from zero, so the member order defines the integers.
    /// </summary>
    public enum BinaryTypeEnum
    {
        Primitive,
        String,
        Object,
        ObjectUrt,
        ObjectUser,
        ObjectArray,
        StringArray,
        PrimitiveArray
    }

    public enum BinaryArrayTypeEnum
    {
        /// <summary>
        /// Explicit values 0 to 5; the offset variants follow the three base kinds in the same
        /// order.
        /// </summary>
        Single = 0,
        Jagged = 1,
        Rectangular = 2,
        SingleOffset = 3,
        JaggedOffset = 4,
        RectangularOffset = 5
    }
}
