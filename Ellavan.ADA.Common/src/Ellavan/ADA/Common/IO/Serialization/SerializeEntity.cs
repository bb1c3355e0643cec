using System;

namespace Ellavan.ADA.Common.IO.Serialization
{
    // The entity and record types ADADeser reads a BinaryFormatter stream into (lost from this
    // assembly); written from ADADeser's calls. An entity is a null, a primitive value, a
    // reference to another object id, an object (its members in val) or an array (its slots in val).
    public struct SerializeEntity
    {
        public static readonly SerializeEntity nullObj = new SerializeEntity();

        private ObjValMask mask;
        // The type id of an object, the referenced object id of a reference, or the string id.
        private int id;

        public object val;

        public SerializeEntity(int referenceId)
        {
            mask = ObjValMask.omvRef;
            id = referenceId;
            val = null;
        }

        public SerializeEntity(InternalPrimitiveTypeE primitiveType, int objectId)
        {
            mask = ObjValMask.ovmPrimitive;
            id = objectId;
            val = null;
        }

        public SerializeEntity(ObjValMask mask, int typeId, int memberCount)
        {
            this.mask = mask;
            id = typeId;
            val = new SerializeEntity[memberCount];
        }

        public SerializeEntity(ObjValMask mask, int length)
        {
            this.mask = mask;
            id = 0;
            val = new SerializeEntity[length];
        }

        public ObjValMask GetMask()
        {
            return mask;
        }

        public new int GetType()
        {
            return id;
        }

        public int GetRef()
        {
            return id;
        }

        public bool IsNull()
        {
            return mask == ObjValMask.omvNull;
        }

        public SerializeEntity GetMember(int index)
        {
            return ((SerializeEntity[])val)[index];
        }

        public int GetArraySize()
        {
            var items = val as SerializeEntity[];
            return items == null ? 0 : items.Length;
        }

        public byte GetByte()
        {
            return Convert.ToByte(val);
        }

        public short GetInt16()
        {
            return Convert.ToInt16(val);
        }

        public int GetInt()
        {
            return Convert.ToInt32(val);
        }

        public long GetInt64()
        {
            return Convert.ToInt64(val);
        }

        public bool GetBool()
        {
            return Convert.ToBoolean(val);
        }

        public string GetString()
        {
            return val as string;
        }

        public DateTime GetDateTime()
        {
            return (DateTime)val;
        }
    }

    // Member layout of a serialized class, as carried by its first ...WithMap record.
    public class SerializeEntityDefinition
    {
        public string typeName;
        public BinaryTypeEnum[] memberTypes;
        public object[] aTypeInfo;
        private readonly string[] memberNames;

        public SerializeEntityDefinition(string[] memberNames)
        {
            this.memberNames = memberNames;
        }

        public int GetMemberIndex(string name)
        {
            return Array.IndexOf(memberNames, name);
        }
    }

    // Record kinds of the BinaryFormatter stream (MS-NRBF RecordTypeEnumeration, same numbers).
    public enum BinaryHeaderEnum
    {
        SerializedStreamHeader = 0,
        Object = 1,
        ObjectWithMap = 2,
        ObjectWithMapAssemId = 3,
        ObjectWithMapTyped = 4,
        ObjectWithMapTypedAssemId = 5,
        ObjectString = 6,
        Array = 7,
        MemberPrimitiveTyped = 8,
        MemberReference = 9,
        ObjectNull = 10,
        MessageEnd = 11,
        Assembly = 12,
        ObjectNullMultiple256 = 13,
        ObjectNullMultiple = 14,
        ArraySinglePrimitive = 15,
        ArraySingleObject = 16,
        ArraySingleString = 17,
        CrossAppDomainMap = 18,
        CrossAppDomainString = 19,
        CrossAppDomainAssembly = 20,
        MethodCall = 21,
        MethodReturn = 22
    }
}
