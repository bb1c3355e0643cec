/*
 * Reads a stream in the .NET BinaryFormatter record layout in two passes and builds ADChangeElem
 * objects from it. Deserialize walks the records from the header to the MessageEnd record,
 * collecting member maps into typeDefinitions and storing in the storage the offset and type id of
 * each object, array and string record. ReadChanges then asks the storage for the ids stored under
 * the first type whose name ends with ADChangeElem, and Resolve seeks back to each offset,
 * re-parses that record and caches the result by id. Field readers follow references through
 * Resolve and copy named members into the audit model, so Deserialize must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.ADA.AuditDataModel;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
namespace Ellavan.ADA.Common.IO.Serialization
{
    /// <summary>
    /// ADA serialized data reader. Based on Microsoft BinaryFormatter Data Reader
    /// </summary>
    public class ADADeser : IDisposable
    {
        // array that is being filled with the records following it
        internal sealed class ArrayFrame
        {
            /// <summary>
            /// Index of the last element filled so far. ReadArray starts it at -1, so the first
            /// increment in AddToArray lands on element 0.
            /// </summary>
            public int position;
            public SerializeEntity array = SerializeEntity.nullObj;
        }

        /// <summary>
        /// Parsed entities keyed by object id, filled by Resolve. ReadChanges resolves the same
        /// object id once per field, so repeat lookups are served from here. Once the cache holds
        /// 200000 entries, Resolve drops up to 50000 of them before adding another.
        /// </summary>
        private Dictionary<int, SerializeEntity> entityCache ;
        /// <summary>
        /// Arrays still waiting for elements. All nested ReadRecord calls share this stack, so a
        /// record read while a frame is open is stored in the innermost open array.
        /// </summary>
        private Stack<ArrayFrame> arrayStack ;

        /// <summary>
        /// Member maps keyed by the object id of the map-carrying record that introduced them.
        /// Later Object records and the type id of each object entity refer to this key. When an id
        /// is seen again, the first definition stays.
        /// </summary>
        private Dictionary<int, SerializeEntityDefinition> typeDefinitions ;
        /// <summary>
        /// True only while Deserialize runs. RecordPosition ignores its calls otherwise, so records
        /// re-read through Resolve write no positions.
        /// </summary>
        private bool recordPositions ;
        private ISerializeEntityStorage storage ;
        private Stream dataStream ;
        private BinaryReader reader ;
        /// <summary>
        /// Cursor for ReadChanges. A value of 0 means start from the first object of the type;
        /// otherwise it holds the id returned last.
        /// </summary>
        private int currentObjectId;

        /// <summary>
        /// Takes over both arguments: Dispose later closes the stream and disposes the storage. The
        /// stream must allow seeking and report its Length, because Deserialize, Resolve and
        /// ReadCount rely on both.
        /// </summary>
        public ADADeser(ISerializeEntityStorage serStorage, Stream stream)
        {
            this.storage = serStorage ;
            // The storage is initialized here, before Deserialize writes any object positions to
            // it.
            this.storage.Initialize() ;
            this.dataStream = stream ;
            this.reader = new BinaryReader(this.dataStream) ;
            this.entityCache = new Dictionary<int, SerializeEntity>() ;
            this.arrayStack = new Stack<ArrayFrame>() ;
            this.typeDefinitions = new Dictionary<int, SerializeEntityDefinition>() ;
        }

        /// <summary>
        /// retrieves array as an array of SerializeEntity for the readable object
        /// </summary>
        private SerializeEntity[] GetArrayField(SerializeEntity entCurrent, string field)
        {
            // GetField has already followed any reference, so the mask check sees the target
            // entity. Anything other than an array entity is rejected.
            SerializeEntity se = GetField(entCurrent, field) ;
            if(se.GetMask() != ObjValMask.omvArr)
            {
                throw new Exception("Not readable object");
            }

            return (SerializeEntity[])se.val;
        }

        /// <summary>
        /// retrieves object from readable object field(name)
        /// </summary>
        private SerializeEntity GetField(SerializeEntity entCurrent, string field)
        {
            // Only object entities carry members. The member index comes from the definition
            // registered under the entity's type id, and the dictionary lookup in GetType throws
            // if no definition exists for that id.
            if(entCurrent.GetMask() != ObjValMask.omvObj)
            {
                throw new Exception("Not readable object");
            }

            int member = GetType(entCurrent.GetType()).GetMemberIndex(field) ;
            // A member name that the definition lacks yields the null entity instead of an error,
            // so optional fields read as null.
            if(member == -1)
            {
                return SerializeEntity.nullObj;
            }

            SerializeEntity se = entCurrent.GetMember(member) ;
            
            // A reference is followed, so callers get the target object rather than its id.
            return Resolve(se) ;
        }

        private void ResetReadPosition()
        {
            // With 0, the next ReadChanges step starts from the first object of the type.
            this.currentObjectId = 0;
        }

        private void TrimCache()
        {
            int count ;
            // At most 50000 keys are taken, in whatever order the dictionary enumerates them. They
            // are copied out first because a Dictionary cannot be changed while its Keys
            // collection is being enumerated. Example: 200000 entries leave 150000 after trimming.
            int[] keysToRemove = new int[this.entityCache.Count > 50000 ? 50000 : this.entityCache.Count];
            count = 0;
            foreach (int key in this.entityCache.Keys)
            {
                keysToRemove[count] = key;
                count++;
                if (count >= keysToRemove.Length)
                {
                    break;
                }
            }
            foreach (int iKey in keysToRemove)
            {
                this.entityCache.Remove(iKey);
            }
        }

        /// <summary>
        /// Returns the entity for an object id and reads it from the stream on a cache miss. With
        /// keepReference false, a record that is itself a reference is followed until a
        /// non-reference entity is reached, and each hop goes through the cache again. The
        /// positions looked up here are written to storage by Deserialize.
        /// </summary>
        private SerializeEntity Resolve(int objectId, bool keepReference)
        {
            SerializeEntity se = SerializeEntity.nullObj;
            if (this.entityCache.ContainsKey(objectId))
            {
                se = this.entityCache[objectId];
            }
            else
            {
                // The check runs before the new entry is added. At 200000 entries the cache drops
                // to 150000 and then grows to 150001 with the new record.
                if (this.entityCache.Count >= 200000)
                {
                    this.TrimCache();
                }

                long position = this.storage.GetObjPos(objectId);

                bool more = false ;

                // The stored position points at the record's header byte, which ReadRecord
                // captures before reading that byte, so the record parses exactly as in the first
                // pass. The seek moves the shared stream position.
                this.dataStream.Position = position;
                // Reads the record plus any array elements that follow it. recordPositions is
                // false by now, so nothing is written back to storage.
                ReadRecord(this.reader, ref more, ref se);
                // The entity is cached under the requested id even when it is a reference, so the
                // hop that follows is cached under its own id.
                this.entityCache.Add(objectId, se);
            }

            // A reference entity holds only the target id. It is followed unless the caller asked
            // for the raw reference.
            if (keepReference || se.GetMask() != ObjValMask.omvRef)
            {
                return se;
            }

            return this.Resolve(se.GetRef(), false);
        }

        //  resolves a reference entity to the referenced object
        private SerializeEntity Resolve(SerializeEntity entCurrent)
        {
            // Any entity that is not a reference, including the null entity, is returned
            // unchanged.
            if (entCurrent.GetMask() == ObjValMask.omvRef)
            {
                return this.Resolve(entCurrent.GetRef(), false);
            }

            return entCurrent;
        }

        // stores the stream position of an object while the data file is being loaded
        private void RecordPosition(int objectId, SerializeEntity iObjValue, long position)
        {
            if (!this.recordPositions)
            {
                return;
            }
            // Only object entities carry a type id. Strings and arrays are stored under type 0, so
            // only object records are filed under a real type id.
            if (iObjValue.GetMask() != ObjValMask.omvObj)
            {
                this.storage.PutObjPos(objectId, 0, position);
            }
            else
            {
                this.storage.PutObjPos(objectId, iObjValue.GetType(), position);
            }

        }

        /// <summary>
        ///  returns definition of serialized object type
        /// </summary>
        public SerializeEntityDefinition GetType(int iTypeId)
        {
            
                // Throws KeyNotFoundException when no member map was registered for the id.
                return this.typeDefinitions[iTypeId];
        }


        /// <summary>
        /// Strips an assembly-qualified member name. The part before the first comma is dropped,
        /// but the space after that comma is kept, and everything from ", Version" on is dropped.
        /// Example: "a, b, Version=1" becomes " b". A plain name such as "when" has no comma and
        /// comes back unchanged.
        /// </summary>
        private static string TrimMemberName(string name)
        {
            int index = name.IndexOf(", ");
            if (index >= 0)
            {
                name = name.Substring(index + 1);
            }
            index = name.IndexOf(", Version");
            if (index >= 0)
            {
                name = name.Substring(0, index);
            }
            return name;

        }

        // deserialize data file
        public void Deserialize()
        {
            // Turns on position recording for this single load pass. The entities built here are
            // thrown away; only the effects on storage, typeDefinitions and arrayStack carry over.
            this.recordPositions = true;

            // The serialization header starts at offset 0, so the stream is rewound even if it was
            // read before.
            this.reader.BaseStream.Position = 0L;
            ReadHeader(this.reader);
            bool more = true;
            // Each ReadRecord call takes one top-level record together with the array elements
            // that follow it. The loop ends only when a MessageEnd record clears more. On a
            // truncated stream, BinaryReader throws EndOfStreamException instead.
            while (more)
            {
                SerializeEntity iObjValue;
                iObjValue = new SerializeEntity();
                this.ReadRecord(this.reader, ref more, ref iObjValue);
            }

            // From here on, Resolve re-reads records without writing positions.
            this.recordPositions = false;

            // PrepareRead is called after all positions are written and before ReadChanges queries
            // the storage.
            this.storage.PrepareRead();

            this.ResetReadPosition();
        }

        /// <summary>
        ///  putting deserialized members to array
        /// </summary>
        private bool AddToArray(SerializeEntity iObjValue, ref SerializeEntity completed, int count)
        {

            // Stores count copies of a value in the innermost open array and tells ReadRecord
            // whether the current record is finished. With no open array, every record is complete
            // on its own. With a frame open, the record is done only when the last slot is filled;
            // the finished array is then popped and handed back through completed. Example: a
            // 5-element array at position -1 that receives a null run of 5 fills slots 0 to 4,
            // reaches position 4 and is popped.
            bool done = true;

            if(arrayStack.Count > 0 )
            {
                done = false;

                ArrayFrame frame = arrayStack.Peek();

                // The sum is widened to long because count can be a 32-bit null-run length. With
                // position 3 and count int.MaxValue, an int sum would wrap negative and pass the
                // check. Negative counts and runs past the last slot are rejected before anything
                // is written.
                if (count < 0 || (long)frame.position + count > frame.array.GetArraySize() - 1)
                {
                    throw new Exception("Members out of range");
                }
                
                for(int i=0;i<count; i++)
                {
                    // The position advances before the write, so it always names the last filled
                    // slot.
                    frame.position++ ;

                    ((SerializeEntity[])frame.array.val)[frame.position] = iObjValue;
                }

                if(frame.position == frame.array.GetArraySize() - 1)
                {
                    done = true;

                    completed = arrayStack.Pop().array ;
                }

                if (frame.position > frame.array.GetArraySize() - 1)
                {
                    throw new Exception("Members out of range");
                }
            }

            return done ;
        }


        /// <summary>
        ///   reads one record together with the array elements that follow it
        /// </summary>
        private void ReadRecord(BinaryReader input, ref bool more, ref SerializeEntity result)
        {
            // result starts as null. After the first counted record it holds that record's value,
            // and AddToArray overwrites it with an array once the array completes. done is reset
            // to true on every pass and is cleared only while an array is still open, so a lone
            // object, string, reference or null record ends the call after one pass.
            result = SerializeEntity.nullObj ;
            bool done;
            SerializeEntity iObjValue = SerializeEntity.nullObj ;
            done = false ;
            BinaryHeaderEnum eBinaryHeaderEnum ;
            long position ;
            int recordCount = 0 ;

            while (!done)
            {
                // The offset of the header byte is kept so RecordPosition can store it and Resolve
                // can later seek straight back to this record.
                position = input.BaseStream.Position ;
                done = true;

                switch ((eBinaryHeaderEnum = (BinaryHeaderEnum)input.ReadByte()))
                {
                    case BinaryHeaderEnum.ObjectNull:

                        done = this.AddToArray(SerializeEntity.nullObj, ref result, 1);

                        break;

                    case BinaryHeaderEnum.ObjectNullMultiple256:

                        // A null run with a one-byte length covers 0 to 255 slots.
                        int nullCount256 = (int)input.ReadByte();

                        done = this.AddToArray(SerializeEntity.nullObj, ref result, nullCount256);

                        break;

                    case BinaryHeaderEnum.ObjectNullMultiple:

                        // A null run with a four-byte length. AddToArray rejects negative lengths
                        // and runs past the end of the array.
                        int nullCount = input.ReadInt32();

                        done = this.AddToArray(SerializeEntity.nullObj, ref result, nullCount);

                        break;

                    case BinaryHeaderEnum.ObjectWithMapTyped:
                    case BinaryHeaderEnum.ObjectWithMapTypedAssemId:

                        // A record with a member map defines a new type as well as an object.
                        iObjValue = this.ReadObjectWithMap(input, eBinaryHeaderEnum, position);

                        done = this.AddToArray(iObjValue, ref result, 1);

                        break;

                    case BinaryHeaderEnum.Assembly:
                    case BinaryHeaderEnum.CrossAppDomainAssembly:

                        // Assembly records define no object. Reading goes on with the next record,
                        // and they are not counted in recordCount.
                        this.ReadAssembly(input, eBinaryHeaderEnum);

                        done = false;

                        continue;

                    case BinaryHeaderEnum.MemberReference:

                        // A reference holds only the id of an object stored elsewhere; Resolve
                        // follows it later.
                        iObjValue = new SerializeEntity(input.ReadInt32());

                        done = this.AddToArray(iObjValue, ref result, 1);

                        break;

                    case BinaryHeaderEnum.Array:
                    case BinaryHeaderEnum.ArraySinglePrimitive:
                    case BinaryHeaderEnum.ArraySingleObject:
                    case BinaryHeaderEnum.ArraySingleString:

                        this.ReadArray(input, eBinaryHeaderEnum, ref iObjValue, position);

                        // A non-empty array keeps the loop reading until AddToArray has filled its
                        // last element. An empty array pushes no frame, so it ends the record at
                        // once. A primitive array carries its elements inline, so it also ends it.
                        if (eBinaryHeaderEnum != BinaryHeaderEnum.ArraySinglePrimitive && iObjValue.val is SerializeEntity[] && ((SerializeEntity[])iObjValue.val).Length != 0)
                        {
                            done = false;
                        }

                        break;

                    case BinaryHeaderEnum.Object:

                        // An Object record reuses a member map registered earlier under the type
                        // id it names.
                        iObjValue = this.ReadObject(input, eBinaryHeaderEnum, position);

                        done = this.AddToArray(iObjValue, ref result, 1);
                        break;

                    case BinaryHeaderEnum.ObjectString:

                        // A string record carries its own id so later references can point at it,
                        // and its position is recorded like an object's.
                        int stringId = input.ReadInt32();

                        string text = input.ReadString();

                        iObjValue = new SerializeEntity(InternalPrimitiveTypeE.String, stringId);

                        iObjValue.val = text;

                        this.RecordString(stringId, text, position);

                        done = this.AddToArray(iObjValue, ref result, 1);

                        break;

                    case BinaryHeaderEnum.MemberPrimitiveTyped:

                        // A primitive record is a type byte followed by the raw value, with no
                        // object id. No position is recorded for it, and its value is not assigned
                        // to iObjValue.
                        InternalPrimitiveTypeE primitiveType = (InternalPrimitiveTypeE)input.ReadByte();

                        SerializeEntity primitive = this.ReadPrimitive(input, primitiveType);

                        done = this.AddToArray(primitive, ref result, 1);

                        break;

                    case BinaryHeaderEnum.MessageEnd:

                        // MessageEnd stops the loop in Deserialize. done stays true, so this call
                        // ends as well.
                        more = false;

                        break;
                    case BinaryHeaderEnum.ObjectWithMap:
                    case BinaryHeaderEnum.ObjectWithMapAssemId:
                    case BinaryHeaderEnum.CrossAppDomainMap:
                    case BinaryHeaderEnum.CrossAppDomainString:
                    default:

                        // Any record type not handled above aborts reading, including the untyped
                        // member maps and the cross-domain records.
                        throw new Exception("not used serialize type");

                }

                // Assembly records skip this count through continue, so recordCount 1 marks the
                // first record that produced a value.
                recordCount++;

                if (recordCount == 1)
                {
                    result = iObjValue;
                }
            }
        }

        private void RecordString(int objectId, string text, long position)
        {
            // A throw-away string entity is built only so RecordPosition sees a non-object mask
            // and stores the string under type 0.
            SerializeEntity tmpMe = new SerializeEntity(InternalPrimitiveTypeE.String, 0);
            tmpMe.val = text;
            this.RecordPosition(objectId, tmpMe, position);
        }

        private SerializeEntity ReadObject(BinaryReader input, BinaryHeaderEnum header, long position)
        {
            // The object id is followed by the id of the record whose member map this object
            // reuses.
            int objectId = input.ReadInt32();

            int tId = input.ReadInt32();

            // The map must appear earlier in the stream. Deserialize meets records in file order,
            // and by the time Resolve runs the map is already registered.
            if (!this.typeDefinitions.ContainsKey(tId))
            {
                throw new Exception("ObjectType not registered");
            }
            SerializeEntityDefinition tSrl = this.typeDefinitions[tId];

            // Member slots are sized from the definition and filled in member order by
            // ReadMembers.
            SerializeEntity iObjValue = new SerializeEntity(ObjValMask.omvObj, tId, tSrl.memberTypes.Length);

            this.ReadMembers(input, tSrl, iObjValue);

            // Member records read inline are recorded before this call, but the position stored
            // here is still this record's header byte.
            this.RecordPosition(objectId, iObjValue, position);

            return iObjValue;
        }

        /// <summary>
        /// Reads the extra type information that follows a member or element type byte. Primitive
        /// kinds carry a primitive type code; ObjectUrt carries a class name; ObjectUser carries a
        /// class name plus an assembly id; strings, objects and object or string arrays carry
        /// nothing. assemblyId stays 0 unless an ObjectUser entry supplies one.
        /// </summary>
        private static object ReadTypeInfo(BinaryTypeEnum type, BinaryReader input, out int assemblyId)
        {
            object typeInfo = null;
            int id = 0;
            switch (type)
            {
                case BinaryTypeEnum.Primitive:
                case BinaryTypeEnum.PrimitiveArray:

                    typeInfo = (InternalPrimitiveTypeE)input.ReadByte();

                    break;
                case BinaryTypeEnum.ObjectUrt:

                    typeInfo = input.ReadString();

                    break;
                case BinaryTypeEnum.ObjectUser:

                    typeInfo = input.ReadString();
                    id = input.ReadInt32();

                    break;
                case BinaryTypeEnum.String:
                case BinaryTypeEnum.Object:
                case BinaryTypeEnum.ObjectArray:
                case BinaryTypeEnum.StringArray:
                    break;

                default:
                    // Any other type byte aborts reading, since the size of its extra data is
                    // unknown.
                    throw new Exception("XMLParseError BinaryType");
            }
            assemblyId = id;
            return typeInfo;

        }

        private void ReadAssembly(BinaryReader input, BinaryHeaderEnum header)
        {
            // Assembly records are read only to move the stream past them; nothing from them is
            // stored.
            BinaryHeaderEnum kind = header ;
            if (kind == BinaryHeaderEnum.CrossAppDomainAssembly)
            {
                int assemblyId = input.ReadInt32();
                int nameId = input.ReadInt32();
            }
            else
            {
                // An ordinary assembly record holds an assembly id followed by a length-prefixed
                // name.
                input.ReadInt32();
                string assemblyName = input.ReadString();
            }
        }

        private SerializeEntity ReadObjectWithMap(BinaryReader input, BinaryHeaderEnum header, long position)
        {
            // Layout: object id, class name, member count, all member names, one type byte per
            // member, then the extra type information for each member in the same order.
            int objectId = input.ReadInt32();

            string typeName = input.ReadString();

            // ReadCount caps the member count by the bytes left, so a corrupt count fails before
            // the name array is allocated.
            int memberCount = ReadCount(input);

            int index;
            string[] memberNames = new string[memberCount];

            int nameIndex;
            for (nameIndex = 0; nameIndex < memberCount; nameIndex++)
            {
                string[] names = memberNames;
                int slot = nameIndex;
                names[slot] = TrimMemberName(input.ReadString());
            }

            BinaryTypeEnum[] memberTypes = new BinaryTypeEnum[memberNames.Length];

            object[] typeInfos = new object[memberNames.Length];

            int typeIndex;
            for (typeIndex = 0; typeIndex < memberCount; typeIndex++)
            {
                memberTypes[typeIndex] = (BinaryTypeEnum)input.ReadByte();
            }

            for (index = 0; index < memberCount; index++)
            {
                int assemblyId = 0;
                // For ObjectUrt and ObjectUser members the class name is read only to advance the
                // stream, and their slot in typeInfos stays null. ReadMemberValue reads those
                // members as whole records and does not use it.
                if (memberTypes[index] != BinaryTypeEnum.ObjectUrt && memberTypes[index] != BinaryTypeEnum.ObjectUser)
                {
                    typeInfos[index] = ReadTypeInfo(memberTypes[index], input, out assemblyId);
                    continue;
                }

                ReadTypeInfo(memberTypes[index], input, out assemblyId);
            }

            // Only the typed map with an assembly id carries a trailing assembly id, which is
            // skipped here.
            if (header == BinaryHeaderEnum.ObjectWithMapTypedAssemId)
            {
                input.ReadInt32();
            }
            SerializeEntityDefinition definition = new SerializeEntityDefinition(memberNames);

            definition.aTypeInfo = typeInfos;
            definition.memberTypes = memberTypes;
            definition.typeName = typeName;

            // The map is registered under this record's own object id. When Resolve re-reads the
            // record, the existing definition is kept and the freshly built one serves only this
            // read.
            if (!this.typeDefinitions.ContainsKey(objectId))
            {
                this.typeDefinitions.Add(objectId, definition);
            }

            // The entity's type id is its own object id, which is the key just registered.
            SerializeEntity se = new SerializeEntity(ObjValMask.omvObj, objectId, memberTypes.Length);

            this.ReadMembers(input, definition, se);

            this.RecordPosition(objectId, se, position);


            return se;
        }

        private void ReadArray(BinaryReader input, BinaryHeaderEnum header, ref SerializeEntity result, long position)
        {
            // Reads an array header and returns the new array entity through result. Primitive
            // arrays are filled here from inline values. Object and string arrays get a frame
            // pushed so the records that follow fill them through AddToArray. Any header other
            // than the three single-array kinds is parsed as a general array.
            SerializeEntity se = SerializeEntity.nullObj;
            int objectId = 0;
            switch (header)
            {
                case BinaryHeaderEnum.Array:
                default:

                    objectId = input.ReadInt32();

                    BinaryArrayTypeEnum iBinaryArrayTypeEnum = (BinaryArrayTypeEnum)input.ReadByte();

                    int rank = input.ReadInt32();

                    // Only rank 0 or 1 is accepted; a multi-dimensional array aborts reading.
                    if (rank > 1)
                    {
                        throw new Exception("ErrorArrayType");
                    }

                    // With rank 1 the length is that dimension's count. With rank 0 the loop does
                    // not run and the array is empty.
                    int length = 0;
                    for (int dimension = 0; dimension < rank; dimension++)
                    {
                        int dimensionLength = ReadCount(input);
                        length += dimensionLength;
                    }

                    se = new SerializeEntity(ObjValMask.omvArr, length);

                    // Offset arrays carry one lower bound per dimension. The bounds are read past
                    // and not kept, so elements are stored from index 0.
                    if (iBinaryArrayTypeEnum == BinaryArrayTypeEnum.SingleOffset || iBinaryArrayTypeEnum == BinaryArrayTypeEnum.JaggedOffset || iBinaryArrayTypeEnum == BinaryArrayTypeEnum.RectangularOffset)
                    {
                        for (int bound = 0; bound < rank; bound++)
                        {
                            input.ReadInt32();
                        }

                    }

                    // The element type and its extra information are read only to advance the
                    // stream, because the elements arrive as separate records.
                    byte elementType = input.ReadByte();

                    int assemblyId ;

                    ReadTypeInfo((BinaryTypeEnum)elementType, input, out assemblyId);

                    break;

                case BinaryHeaderEnum.ArraySinglePrimitive:

                    objectId = input.ReadInt32();

                    se = new SerializeEntity(ObjValMask.omvArr, ReadCount(input));

                    // Elements of a primitive array have no headers. Each value is read raw using
                    // the type code, and ReadPrimitive rejects types it does not handle.
                    InternalPrimitiveTypeE primitiveElementType = (InternalPrimitiveTypeE)input.ReadByte();

                    for (int element = 0; element < se.GetArraySize(); element++)
                    {
                        ((SerializeEntity[])se.val)[element] = this.ReadPrimitive(input, primitiveElementType);
                    }

                    break;

                case BinaryHeaderEnum.ArraySingleObject:

                    objectId = input.ReadInt32();

                    se = new SerializeEntity(ObjValMask.omvArr, ReadCount(input));

                    break;

                case BinaryHeaderEnum.ArraySingleString:

                    objectId = input.ReadInt32();

                    se = new SerializeEntity(ObjValMask.omvArr, ReadCount(input));
                    break;
            }

            // Arrays are recorded under type 0, because their mask is not an object mask.
            this.RecordPosition(objectId, se, position);

            result = se;
            // Empty arrays and primitive arrays are complete at this point and get no frame. A
            // frame position of -1 means no slot is filled yet.
            if (se.GetArraySize() > 0 && header != BinaryHeaderEnum.ArraySinglePrimitive)
            {
                ArrayFrame frame = new ArrayFrame();
                frame.array = se ;
                frame.position = -1;
                arrayStack.Push(frame) ;
            }
        }

        // reads an element or member count; each counted item takes at least one byte of the remaining data
        private static int ReadCount(BinaryReader input)
        {
            // Example: with 10 bytes left after the count, a count of 20 is rejected. The check
            // stops negative counts, and counts larger than the remaining data, before they size
            // an allocation.
            int count = input.ReadInt32();
            if (count < 0 || count > input.BaseStream.Length - input.BaseStream.Position)
            {
                throw new Exception("Count out of range");
            }
            return count;
        }

        private void ReadMemberValue(BinaryReader input, BinaryTypeEnum memberType, object typeInfo, ref SerializeEntity result)
        {
            // Reads one member's value according to its declared type. The caller passes result in
            // already set. A String member whose header is neither a string record nor a reference
            // leaves result unchanged after its header byte is consumed. A Primitive member
            // without a primitive type code also leaves result unchanged.
            long position = 0L;

            BinaryHeaderEnum eBinaryHeaderEnum;

            int stringId;
            string text;

            int ID;

            InternalPrimitiveTypeE eInternalPrimitiveTypeE;

            int referenceId;

            switch (memberType)
            {
                case BinaryTypeEnum.ObjectUrt:
                case BinaryTypeEnum.ObjectUser:
                    bool more = true;

                    // A member of class type arrives as a complete record of its own, so the full
                    // record reader parses it and its more flag is discarded.
                    ReadRecord(input, ref more, ref result);

                    return;

                case BinaryTypeEnum.String:

                    // The header position is kept so the string record can be re-read by id later.
                    position = input.BaseStream.Position;
                    eBinaryHeaderEnum = (BinaryHeaderEnum)input.ReadByte();
                    if (eBinaryHeaderEnum == BinaryHeaderEnum.ObjectString)
                    {
                        stringId = input.ReadInt32();
                        text = input.ReadString();
                        result = new SerializeEntity(InternalPrimitiveTypeE.String, stringId);
                        result.val = text;
                        this.RecordString(stringId, text, position);
                        return;
                    }

                    if (eBinaryHeaderEnum == BinaryHeaderEnum.MemberReference)
                    {
                        ID = input.ReadInt32();
                        result = new SerializeEntity(ID);

                        return;
                    }

                    break;

                case BinaryTypeEnum.Primitive:

                    // Primitive members carry no header. The type code saved in the member map
                    // decides how the value is read.
                    if (typeInfo is InternalPrimitiveTypeE)
                    {
                        eInternalPrimitiveTypeE = (InternalPrimitiveTypeE)typeInfo;
                        
                        result = this.ReadPrimitive(input, eInternalPrimitiveTypeE);
                        
                        return;
                    }

                    break;

                case BinaryTypeEnum.ObjectArray:
                case BinaryTypeEnum.StringArray:
                case BinaryTypeEnum.PrimitiveArray:

                    // An array member may be a reference to an array stored elsewhere, a null, or
                    // an array record inline; the inline case goes to ReadArray with the header
                    // just read.
                    position = input.BaseStream.Position;

                    eBinaryHeaderEnum = (BinaryHeaderEnum)input.ReadByte();
                    if (eBinaryHeaderEnum == BinaryHeaderEnum.MemberReference)
                    {
                        referenceId = input.ReadInt32();
                        result = new SerializeEntity(referenceId);
                        return;
                    }

                    if (eBinaryHeaderEnum == BinaryHeaderEnum.ObjectNull)
                    {
                        result = SerializeEntity.nullObj;
                        return;
                    }

                    ReadArray(input, eBinaryHeaderEnum, ref result, position);
                    return;

                case BinaryTypeEnum.Object:
                default:
                    // Members typed as plain Object are not supported and abort reading.
                    throw new Exception("not implenemted BinaryTypeEnum");
            }
        }

        private SerializeEntity ReadPrimitive(BinaryReader input, InternalPrimitiveTypeE primitiveType)
        {
            // The entity is typed first and its val filled below. Only the listed primitive types
            // are handled; every other type code aborts reading.
            SerializeEntity se = new SerializeEntity(primitiveType, 0);
            switch (primitiveType)
            {
                case InternalPrimitiveTypeE.Byte:

                    se.val = input.ReadByte();

                    break;

                case InternalPrimitiveTypeE.Int16:

                    se.val = input.ReadInt16();

                    break;

                case InternalPrimitiveTypeE.Int32:

                    se.val = input.ReadInt32();

                    break;

                case InternalPrimitiveTypeE.Boolean:

                    // Any non-zero byte reads as true.
                    se.val = input.ReadByte() != 0;

                    break;

                case InternalPrimitiveTypeE.DateTime:

                    // The 64-bit value is in DateTime.ToBinary form, so both the ticks and the
                    // kind are restored.
                    se.val = DateTime.FromBinary(input.ReadInt64());

                    break;

                case InternalPrimitiveTypeE.Int64:

                    se.val = input.ReadInt64();

                    break;

                case InternalPrimitiveTypeE.Single:

                    se.val = input.ReadSingle();

                    break;
                default:
                    throw new Exception("Unexpected block");
            }
            return se;
        }


        private void ReadMembers(BinaryReader input, SerializeEntityDefinition definition, SerializeEntity target)
        {
            // Fills the member slots of target in definition order, which is also the order the
            // member values appear in the stream.
            int index = 0;

            for (index = 0 ; index < definition.memberTypes.Length ; index++)
            {
                SerializeEntity tmp ;
                // Each member starts as a fresh entity, and that entity remains if ReadMemberValue
                // reads nothing for it.
                tmp = new SerializeEntity();
                this.ReadMemberValue(input, definition.memberTypes[index], definition.aTypeInfo[index], ref tmp);
                ((SerializeEntity[])target.val)[index] = tmp;
            }
        }

        internal static int NormalizeId(int value)
        {
            // Maps a header id to a non-negative value. Positive values pass through, -1 becomes
            // 2147483646, and any other value is negated, so -5 gives 5 and 0 gives 0. The while
            // body returns on its first pass, so the loop acts as an if.
            int id = value;
            while (id > 0L)
            {
                return value;
            }

            if (id == -1L)
            {
                return 2147483647 + value;
            }

            return -1 * value;
        }

        private static void ReadHeader(BinaryReader input)
        {
            // The header record is 17 bytes: a record-type byte followed by four little-endian
            // 32-bit values at offsets 1, 5, 9 and 13. ReadBytes returns fewer bytes at the end of
            // the stream instead of throwing, which is why the length is checked.
            byte[] header = input.ReadBytes(17);

            if (header.Length < 17)
            {
                throw new Exception("Fail read serialization header");
            }

            int majorVersion = GetIntFromArray(header, 9);

            byte recordType = header[0];

            NormalizeId(GetIntFromArray(header, 1));
            NormalizeId(GetIntFromArray(header, 5));
            GetIntFromArray(header, 13);
        }

        public static int GetIntFromArray(byte[] array, int index)
        {
            // Assembles a little-endian 32-bit value. Bytes 01 02 00 00 give 513, and a top byte
            // of 0x80 or more gives a negative result. The array must hold four bytes from index
            // on.
            return (int)array[index] | (int)array[index + 1] << 8 | (int)array[index + 2] << 16 | (int)array[index + 3] << 24;
        }

        private int FindTypeId(string typeName)
        {
            // Returns the key of the first member map whose type name ends with typeName, ignoring
            // case, or 0 when none does. Suffix matching accepts namespace-qualified names. With
            // several matches, the winner depends on dictionary enumeration order.
            int result = 0;
            foreach (int tmp in this.typeDefinitions.Keys)
            {
                if (this.typeDefinitions[tmp].typeName.ToLower().EndsWith(typeName.ToLower()))
                {
                    result = tmp;
                    break;
                }
            }
           
            return result;
        }
        
        private Guid ReadGuid(SerializeEntity entity)
        {
            // Rebuilds a Guid from the eleven private fields of its serialized form: _a as int, _b
            // and _c as short, and _d to _k as bytes. They are passed in the order the Guid
            // constructor takes them.
            SerializeEntity iObjValue = this.GetField(entity, "_a");
            int part1 = iObjValue.GetInt();
            SerializeEntity iObjValue2 = this.GetField(entity, "_b");
            iObjValue = iObjValue2;
            short part2 = iObjValue.GetInt16();
            iObjValue = this.GetField(entity, "_c");
            short part3 = iObjValue.GetInt16();
            iObjValue = this.GetField(entity, "_d");
            byte part4 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_e");
            byte part5 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_f");
            byte part6 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_g");
            byte part7 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_h");
            byte part8 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_i");
            byte part9 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_j");
            byte part10 = iObjValue.GetByte();
            iObjValue = this.GetField(entity, "_k");
            byte part11 = iObjValue.GetByte();
            return new Guid(part1, part2, part3, part4, part5, part6, part7, part8, part9, part10, part11);
        }

        /// <summary>
        ///   reads the changes from the data file
        /// </summary>
        public IEnumerable<ADChangeElem> ReadChanges()
        {
            // The body runs lazily, so Deserialize must finish before the first MoveNext, not
            // merely before this call. Without a member map whose name ends in ADChangeElem, the
            // sequence is empty.
            int typeId;
            typeId = this.FindTypeId("ADChangeElem");
            if (typeId == 0)
            {
                Trace.TraceInformation("ADCommon: Not found any ADChangeElem object type id");
                yield break;
            }

            // Every enumeration restarts from the first object of the type, because the cursor
            // lives in a shared field.
            this.ResetReadPosition();

            while (true)
            {
                // The storage hands out the ids of objects filed under this type id during
                // Deserialize, and -1 once there are no more.
                this.currentObjectId = (this.currentObjectId == 0 ? this.storage.GetFirstObjectIDOfType(typeId) : this.storage.GetNextObjectIDOfType(this.currentObjectId, typeId));
                int objectId = this.currentObjectId;
                if (objectId == -1)
                {
                    break;
                }
                // Fields read through ReadString, ReadBool and ReadDateTime keep their
                // ADChangeElem defaults when the member is missing or null. The id-based overloads
                // resolve the object on every call, which the entity cache makes cheap.
                ADChangeElem adChangeElem = new ADChangeElem();
                this.ReadDateTime(objectId, "when", ref adChangeElem.when);
                this.ReadString(objectId, "strObjectType", ref adChangeElem.strObjectType);
                this.ReadString(objectId, "strObjectPath", ref adChangeElem.strObjectPath);
                this.ReadString(objectId, "strObjectPath_New", ref adChangeElem.strObjectPath_New);
                this.ReadString(objectId, "ObjectSid", ref adChangeElem.ObjectSid);
                this.ReadString(objectId, "strObjectGuid", ref adChangeElem.strObjectGuid);
                this.ReadString(objectId, "objectstring", ref adChangeElem.objectstring);
                this.ReadString(objectId, "WhenChanged", ref adChangeElem.WhenChanged);
                this.ReadString(objectId, "strObjectTypeInSchema", ref adChangeElem.strObjectTypeInSchema);
                // MembershipGuid is a nested Guid object, so its fields are read through ReadGuid
                // only when it is present.
                SerializeEntity iObjValue = this.GetField(this.Resolve(objectId, false), "MembershipGuid");
                if (!iObjValue.IsNull())
                {
                    adChangeElem.MembershipGuid = this.ReadGuid(iObjValue);
                }
                this.ReadInt(objectId, "EventDifferent", ref adChangeElem.EventDifferent);
                this.ReadBool(objectId, "bIsReferencedToAAL", ref adChangeElem.bIsReferencedToAAL);
                this.ReadBool(objectId, "bProcessed", ref adChangeElem.bProcessed);
                this.ReadBool(objectId, "bRepeat", ref adChangeElem.bRepeat);
                this.ReadBool(objectId, "bObjectPath", ref adChangeElem.bObjectPath);
                this.ReadBool(objectId, "AllDifferentsEquals", ref adChangeElem.AllDifferentsEquals);
                this.ReadBool(objectId, "bIsExchangeAAL", ref adChangeElem.bIsExchangeAAL);
                ADChangeElem adChangeElem2 = adChangeElem;
                SerializeEntity iObjValue2;
                iObjValue2 = this.GetResolvedField(objectId, "ww_timespamp");
                adChangeElem2.ww_timespamp = iObjValue2.GetInt64();
                SerializeEntity iObjValue3 = this.GetResolvedField(objectId, "ctChangeType");
                // Enums are stored as small objects whose first member holds the numeric value, so
                // anything that is not an object is rejected.
                if (iObjValue3.GetMask() != ObjValMask.omvObj)
                {
                    throw new Exception("BadStructureADChangeType");
                }
                adChangeElem.ctChangeType = (ChangeType)iObjValue3.GetMember(0).GetInt();
                SerializeEntity iObjValue4 = this.GetResolvedField(objectId, "m_RepHeader");
                // The replication header fields are copied only when that member is present and
                // not null.
                if (!iObjValue4.IsNull())
                {
                    adChangeElem.m_RepHeader.iVersion = this.GetField(iObjValue4, "iVersion").GetInt();
                    adChangeElem.m_RepHeader.schemaDN = this.GetField(iObjValue4, "schemaDN").GetString();
                    adChangeElem.m_RepHeader.configurationDN = this.GetField(iObjValue4, "configurationDN").GetString();
                }
                SerializeEntity iObjValue5 = this.GetResolvedField(objectId, "hWhereChanged");
                adChangeElem.hWhereChanged = this.ReadWhereChanged(iObjValue5);
                SerializeEntity iObjValue6 = this.GetResolvedField(objectId, "hWhoChanged");
                adChangeElem.hWhoChanged = this.ReadWhoChanged(iObjValue6);
                SerializeEntity iObjValue7 = this.GetResolvedField(objectId, "htObjProps");
                if (!iObjValue7.IsNull())
                {
                    // Hashtables are stored as parallel ht_keys and ht_values arrays, where the
                    // pair at the same index forms one entry, so differing lengths mean a broken
                    // structure. Example: keys [k0, k1] and values [v0, v1] give the entries k0 to
                    // v0 and k1 to v1.
                    SerializeEntity[] keys = this.GetArrayField(iObjValue7, "ht_keys");
                    SerializeEntity[] values = this.GetArrayField(iObjValue7, "ht_values");
                    if (keys.Length != values.Length)
                    {
                        throw new Exception("BadStructure_htObjProp");
                    }
                    for (int i = 0; i < keys.Length; i++)
                    {
                        // Array slots may hold references, so both sides are resolved before their
                        // strings are taken.
                        SerializeEntity iObjValue8 = this.Resolve(keys[i]);
                        SerializeEntity iObjValue9 = this.Resolve(values[i]);
                        adChangeElem.htObjProps.Add(iObjValue8.GetString(), iObjValue9.GetString());
                    }
                }
                SerializeEntity iObjValue10 = this.GetResolvedField(objectId, "htRWObjProps");
                if (!iObjValue10.IsNull())
                {
                    SerializeEntity[] keys = this.GetArrayField(iObjValue10, "ht_keys");
                    SerializeEntity[] values = this.GetArrayField(iObjValue10, "ht_values");
                    if (keys.Length != values.Length)
                    {
                        throw new Exception("BadStructure_htObjProp");
                    }
                    for (int j = 0; j < keys.Length; j++)
                    {
                        SerializeEntity iObjValue11 = this.Resolve(keys[j]);
                        SerializeEntity iObjValue12 = this.Resolve(values[j]);
                        // Values in this table are property objects, so they are converted through
                        // ReadProp rather than read as strings.
                        ADProp adProp = this.ReadProp(iObjValue12);
                        adChangeElem.htRWObjProps.Add(iObjValue11.GetString(), adProp);
                    }
                }
                // ReadSubjects resolves the same object again by id and returns an empty list when
                // there is no subjects member.
                foreach (Subject current in this.ReadSubjects(objectId))
                {
                    adChangeElem.Subjects.Add(current);
                }
                SerializeEntity iObjValue13 = this.GetResolvedField(objectId, "arrDetails");
                if (!iObjValue13.IsNull())
                {
                    // The details collection object keeps its items in its array member. Null
                    // slots are skipped, and each item is resolved before it is converted.
                    SerializeEntity[] details = this.GetArrayField(iObjValue13, "array");
                    SerializeEntity[] items = details;
                    for (int k = 0; k < items.Length; k++)
                    {
                        SerializeEntity iObjValue14 = items[k];
                        if (!iObjValue14.IsNull())
                        {
                            ADChangeDetails aDChangeDetails = this.ReadChangeDetails(this.Resolve(iObjValue14));
                            adChangeElem.arrDetails.Add(aDChangeDetails);
                        }
                    }
                }
                // Each element is handed out as soon as it is built, so a caller can stop early
                // without reading the remaining objects.
                yield return adChangeElem;
            }
        }

        private ADChangeDetails ReadChangeDetails(SerializeEntity entity)
        {
            // Reads a change-details object that is already resolved. A member missing or null in
            // the stream leaves its ADChangeDetails default, except ww_timespamp, which is read
            // without a check.
            ADChangeDetails details = new ADChangeDetails();
            this.ReadString(entity, "strPropName", ref details.strPropName);
            this.ReadString(entity, "strPropName_Full", ref details.strPropName_Full);
            this.ReadString(entity, "strOldVal_Full", ref details.strOldVal_Full);
            this.ReadString(entity, "strOldVal", ref details.strOldVal);
            this.ReadBool(entity, "bOldEmpty", ref details.bOldEmpty);
            this.ReadString(entity, "strNewVal", ref details.strNewVal);
            this.ReadBool(entity, "bNewEmpty", ref details.bNewEmpty);
            this.ReadBool(entity, "bMulti", ref details.bMulti);
            this.ReadString(entity, "WhenChanged", ref details.WhenChanged);
            this.ReadDateTime(entity, "when", ref details.when);
            details.ww_timespamp = this.GetResolvedField(entity, "ww_timespamp").GetInt64();
            this.ReadBool(entity, "bDeleted", ref details.bDeleted);
            this.ReadBool(entity, "bShowOnlyPropName", ref details.bShowOnlyPropName);
            this.ReadBool(entity, "bValuesUnknown", ref details.bValuesUnknown);
            this.ReadBool(entity, "bShowNotChangedValue", ref details.bShowNotChangedValue);
            this.ReadBool(entity, "bIsDirSync", ref details.bIsDirSync);
            this.ReadBool(entity, "bIsExchangeAAL", ref details.bIsExchangeAAL);
            this.ReadBool(entity, "bIsExchangeParameterAAL", ref details.bIsExchangeParameterAAL);
            this.ReadBool(entity, "bRepeat", ref details.bRepeat);
            this.ReadBool(entity, "bProcessed", ref details.bProcessed);
            this.ReadBool(entity, "bFromEvent", ref details.bFromEvent);
            this.ReadString(entity, "strOmitDetail", ref details.strOmitDetail);
            this.ReadString(entity, "strOldValOrigin", ref details.strOldValOrigin);
            this.ReadString(entity, "strNewValOrigin", ref details.strNewValOrigin);
            this.ReadBool(entity, "bNovalue", ref details.bNovalue);
            // Each of these members is copied only when it is present and not null.
            SerializeEntity iObjValue = this.GetResolvedField(entity, "intObjectPath");
            if (!iObjValue.IsNull())
            {
                details.intObjectPath = iObjValue.GetInt();
            }
            iObjValue = this.GetResolvedField(entity, "IsPreviousValueUnescaped");
            if (!iObjValue.IsNull())
            {
                details.IsPreviousValueUnescaped = iObjValue.GetBool();
            }
            iObjValue = this.GetResolvedField(entity, "IsCurrentValueUnescaped");
            if (!iObjValue.IsNull())
            {
                details.IsCurrentValueUnescaped = iObjValue.GetBool();
            }
            iObjValue = this.GetResolvedField(entity, "IncrementalValue");
            if (!iObjValue.IsNull())
            {
                details.IncrementalValue = iObjValue.GetBool();
            }
            iObjValue = this.GetResolvedField(entity, "ADSyntax");
            if (!iObjValue.IsNull())
            {
                // The first member of the enum object holds the numeric syntax value.
                details.ADSyntax = (ActiveDirectorySyntax)iObjValue.GetMember(0).GetInt();
            }
            foreach (Subject subject in this.ReadSubjects(entity))
            {
                details.Subjects.Add(subject);
            }
            // Both tables come back empty when the member is null.
            details.hWhoChanged = this.ReadWhoChanged(this.GetResolvedField(entity, "hWhoChanged"));
            details.hWhereChanged = this.ReadWhereChanged(this.GetResolvedField(entity, "hWhereChanged"));
            return details;
        }

        private List<Subject> ReadSubjects(int objectId)
        {
            return this.ReadSubjects(this.Resolve(objectId, false));
        }

        private List<Subject> ReadSubjects(SerializeEntity entity)
        {
            List<Subject> list = new List<Subject>();
            SerializeEntity iObjValue = this.GetResolvedField(entity, "subjects");
            if (iObjValue.IsNull())
            {
                return list;
            }
            // subjects is a wrapper object: its _instance member holds a list-like object, whose
            // array member holds the items. Each step is looked up by name.
            SerializeEntity iObjValue2 = this.GetField(iObjValue, "_instance");
            SerializeEntity[] subjects = this.GetArrayField(iObjValue2, "array");
            SerializeEntity[] items = subjects;
            for (int i = 0; i < items.Length; i++)
            {
                SerializeEntity iObjValue3 = items[i];
                // Null slots are skipped. Each other slot is resolved because it may be a
                // reference.
                if (!iObjValue3.IsNull())
                {
                    SerializeEntity iObjValue4 = this.Resolve(iObjValue3);
                    Subject subject = new Subject();
                    // Initiator, OriginatingServer, ModificationTime and Source are read without
                    // null checks. Source is an enum object read through its first member.
                    subject.Initiator = this.GetField(iObjValue4, "Initiator").GetString();
                    subject.OriginatingServer = this.GetField(iObjValue4, "OriginatingServer").GetString();
                    subject.ModificationTime = this.GetField(iObjValue4, "ModificationTime").GetDateTime();
                    subject.Source = (InformationSource)this.GetField(iObjValue4, "Source").GetMember(0).GetInt();
                    // Network information is optional. When present, its array member holds the
                    // entries, and ReadNetworkInfo resolves each one.
                    SerializeEntity iObjValue5 = this.GetField(iObjValue4, "NetworkInfo");
                    if (!iObjValue5.IsNull())
                    {
                        SerializeEntity[] networkInfos = this.GetArrayField(iObjValue5, "array");
                        SerializeEntity[] infoItems = networkInfos;
                        for (int j = 0; j < infoItems.Length; j++)
                        {
                            SerializeEntity iObjValue6 = infoItems[j];
                            if (!iObjValue6.IsNull())
                            {
                                NetworkInfo item = this.ReadNetworkInfo(iObjValue6);
                                subject.NetworkInfo.Add(item);
                            }
                        }
                    }
                    list.Add(subject);
                }
            }
            return list;
        }

        private NetworkInfo ReadNetworkInfo(SerializeEntity entity)
        {
            NetworkInfo networkInfo = new NetworkInfo();
            // The entity may be a reference taken from an array slot, so it is resolved first.
            // Each field is then copied only when present and not null.
            entity = this.Resolve(entity);
            SerializeEntity iObjValue = this.GetField(entity, "MAC");
            if (!iObjValue.IsNull())
            {
                networkInfo.MAC = iObjValue.GetString();
            }
            iObjValue = this.GetField(entity, "Workstation");
            if (!iObjValue.IsNull())
            {
                networkInfo.Workstation = iObjValue.GetString();
            }
            iObjValue = this.GetField(entity, "Logon");
            if (!iObjValue.IsNull())
            {
                networkInfo.Logon = iObjValue.GetDateTime();
            }
            iObjValue = this.GetField(entity, "Logoff");
            if (!iObjValue.IsNull())
            {
                networkInfo.Logoff = iObjValue.GetDateTime();
            }
            return networkInfo;
        }

        private ADProp ReadProp(SerializeEntity entity)
        {
            string attributeSyntax = null;
            // LdapName, UserAttributeSyntax and bCounted are read without null checks. The first
            // two go to the ADProp constructor and bCounted to its field.
            SerializeEntity iObjValue = this.GetField(entity, "LdapName");
            string ldapName = iObjValue.GetString();
            SerializeEntity iObjValue2 = this.GetField(entity, "UserAttributeSyntax");
            string syntax = iObjValue2.GetString();
            attributeSyntax = syntax;
            ADProp aDProp = new ADProp(ldapName, attributeSyntax);
            iObjValue = this.GetField(entity, "bCounted");
            aDProp.bCounted = iObjValue.GetBool();
            return aDProp;
        }

        private void ReadBool(int objectId, string field, ref bool value)
        {
            // The id-based overloads resolve the object and delegate to the entity-based versions.
            this.ReadBool(this.Resolve(objectId, false), field, ref value);
        }

        private void ReadBool(SerializeEntity entity, string field, ref bool value)
        {
            // A missing or null member leaves value unchanged, which is why value is passed by
            // ref.
            entity = this.GetField(entity, field);
            if (entity.IsNull())
            {
                return;
            }
            value = entity.GetBool();
        }

        private void ReadInt(int objectId, string field, ref int value)
        {
            // Unlike the other ref readers, this one has no null check and always assigns.
            SerializeEntity iObjValue = this.GetResolvedField(objectId, field);
            value = iObjValue.GetInt();
        }

        private void ReadString(int objectId, string field, ref string value)
        {
            this.ReadString(this.Resolve(objectId, false), field, ref value);
        }

        private void ReadString(SerializeEntity entity, string field, ref string value)
        {
            entity = this.GetField(entity, field);
            if (entity.IsNull())
            {
                return;
            }
            value = entity.GetString();
        }

        private void ReadDateTime(int objectId, string field, ref DateTime value)
        {
            this.ReadDateTime(this.Resolve(objectId, false), field, ref value);
        }

        private void ReadDateTime(SerializeEntity entity, string field, ref DateTime value)
        {
            entity = this.GetField(entity, field);
            if (entity.IsNull())
            {
                return;
            }
            value = entity.GetDateTime();
        }

        private SerializeEntity GetResolvedField(int objectId, string field)
        {
            return this.Resolve(this.GetResolvedField(this.Resolve(objectId, false), field));
        }

        private SerializeEntity GetResolvedField(SerializeEntity entity, string field)
        {
            // Like GetField, a member name absent from the definition yields the null entity, and
            // a reference stored in the slot is followed through the cache.
            if (entity.GetMask() != ObjValMask.omvObj)
            {
                throw new Exception("Bad Max");
            }
            int memberIndex = this.typeDefinitions[entity.GetType()].GetMemberIndex(field);
            if (memberIndex == -1)
            {
                return SerializeEntity.nullObj;
            }
            SerializeEntity se = ((SerializeEntity[])entity.val)[memberIndex];
            if (se.GetMask() == ObjValMask.omvRef)
            {
                return this.Resolve(se.GetRef(), false);
            }
            return se;
        }

        private Hashtable ReadWhereChanged(SerializeEntity entity)
        {
            // Maps each key string to a list of the non-null strings held in the value's array
            // member. A null entity gives an empty table.
            Hashtable hashtable = new Hashtable();
            if (!entity.IsNull())
            {
                SerializeEntity[] keys = this.GetArrayField(entity, "ht_keys");
                SerializeEntity[] values = this.GetArrayField(entity, "ht_values");
                if (keys.Length != values.Length)
                {
                    throw new Exception("BadStructure_htObjProp");
                }
                for (int i = 0; i < keys.Length; i++)
                {
                    SerializeEntity iObjValue = this.Resolve(keys[i]);
                    // Each value is a list-like object, so any reference is resolved first and
                    // then its array member is fetched.
                    SerializeEntity[] servers = this.GetArrayField(this.Resolve(values[i]), "array");
                    List<string> list = new List<string>();
                    SerializeEntity[] items = servers;
                    for (int j = 0; j < items.Length; j++)
                    {
                        SerializeEntity iObjValue2 = items[j];
                        if (!iObjValue2.IsNull())
                        {
                            list.Add(this.Resolve(iObjValue2).GetString());
                        }
                    }
                    // Hashtable.Add throws on a repeated key, so duplicate keys in the stream
                    // abort reading.
                    hashtable.Add(this.Resolve(iObjValue).GetString(), list);
                }
            }
            return hashtable;
        }

        private Hashtable ReadWhoChanged(SerializeEntity entity)
        {
            Hashtable hashtable = new Hashtable();
            if (!entity.IsNull())
            {
                SerializeEntity[] keys = this.GetArrayField(entity, "ht_keys");
                SerializeEntity[] values = this.GetArrayField(entity, "ht_values");
                if (keys.Length != values.Length)
                {
                    throw new Exception("BadStructure_htObjProp");
                }
                for (int i = 0; i < keys.Length; i++)
                {
                    SerializeEntity iObjValue = this.Resolve(keys[i]);
                    SerializeEntity iObjValue2 = this.Resolve(values[i]);
                    // Maps each key string to a DateTime. A duplicate key makes Hashtable.Add
                    // throw.
                    hashtable.Add(iObjValue.GetString(), iObjValue2.GetDateTime());
                }
            }
            return hashtable;
        }

        //  IDisposable
        public void Dispose()
        {
            // The reader is closed before the stream is disposed. The reader and the storage are
            // cleared so that a second Dispose skips them.
            if (this.reader != null)
            {
                this.reader.Close();
                this.reader = null;
            }
            if (this.dataStream != null)
            {
                // BinaryReader.Close already closes the stream it wraps, and disposing a Stream
                // again is allowed.
                this.dataStream.Dispose();
            }
            if (this.storage != null)
            {
                this.storage.Dispose();
                this.storage = null;
            }
        }

    }
}
