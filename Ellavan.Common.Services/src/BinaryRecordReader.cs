/*
 * Turns a stream of binary serialization records into a tree of deserialized nodes. Deserialize
 * calls InnerParse until a MessageEnd record; InnerParse reads one record tag and builds a node
 * for it. For class and array records, InnerParse then calls a LinkObject overload that reads the
 * member or element values stored right after the record, and each value that is a record of its
 * own recurses back into InnerParse. Every object node is cached in _objects with its record, so
 * later ClassWithId records can build from an earlier record and ResolveReferences can swap
 * reference placeholders for real nodes once the stream is read. The MessageEnd flag is never
 * cleared, so a second Deserialize call on the same instance returns null at once.
 */
#nullable disable
using Ellavan.Common.Services.Serialization.Deserialized;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal sealed class BinaryRecordReader
{
    /// <summary>
    /// Pairs the record read from the stream with the node built from it. ClassWithId needs the
    /// record to build a new node from an earlier member list, and ResolveReferences needs the node
    /// to hand it out.
    /// </summary>
    private struct CachedEntry
    {
        private DeserializedInstance _instance;
        private SerializedValue _record;

        internal DeserializedInstance GetInstance() => this._instance;

        internal void SetInstance(DeserializedInstance instance)
        {
            this._instance = instance;
        }

        internal SerializedValue GetRecord() => this._record;

        internal void SetRecord(SerializedValue record)
        {
            this._record = record;
        }
    }
    /// <summary>
    /// Source of every record and inline primitive. Reads are strictly sequential, so member and
    /// element values must be consumed in exactly the order LinkObject visits them.
    /// </summary>
    private readonly BinaryStreamReader _reader;
    /// <summary>
    /// Set only by a MessageEnd record; it ends the Deserialize loop.
    /// </summary>
    private bool _messageEndEncountered;
    /// <summary>
    /// Null elements still owed by the last ObjectNullMultiple record.
    /// </summary>
    private int _pendingNulls;
    /// <summary>
    /// Every cached node, keyed by its stream object id. Dictionary.Add throws ArgumentException if
    /// the stream repeats an id.
    /// </summary>
    private readonly Dictionary<int, CachedEntry> _objects = new Dictionary<int, CachedEntry>();
    private readonly Dictionary<int, List<CachedEntry>> _stringsArrays = new Dictionary<int, List<CachedEntry>>();
    /// <summary>
    /// One shared marker handed to the factory for each ObjectNull record.
    /// </summary>
    private static readonly NullValueMarker NullObject = new NullValueMarker();

    public BinaryRecordReader(BinaryStreamReader reader) => this._reader = reader;

    /// <summary>
    /// Reads records up to MessageEnd. The first record that yields a node is the root; references
    /// are resolved once the whole stream is read.
    /// </summary>
    internal DeserializedInstance Deserialize()
    {
        DeserializedInstance root = null;
        // Nodes returned after the root are dropped here. Object and array nodes still stay in
        // _objects, so references to them can resolve.
        while (!this._messageEndEncountered)
        {
            DeserializedInstance instance = this.InnerParse();
            if (root == null)
                root = instance;
        }
        // If no node came before MessageEnd, the result is null and nothing is resolved.
        if (root != null)
            BinaryRecordReader.ResolveReferences(root, this._objects);
        return root;
    }

    private DeserializedInstance InnerParse()
    {
        // An ObjectNullMultiple record stands for several null elements; the ones after the first
        // are handed out here without reading.
        if (this._pendingNulls > 0)
        {
            --this._pendingNulls;
            return null;
        }
        // Each case reads exactly the body for its tag. Cases that build a class or array node
        // also read the values that follow it before returning.
        switch (this._reader.ReadRecordTypeEnum())
        {
            // The header record is read only to move past it; it yields no node.
            case ReaderOperation.SerializedStreamHeader:
                this._reader.ReadClassWithMembersRecord();
                break;
            case ReaderOperation.ClassWithId:
                // Looks up the record cached under the Depth() id, builds a new node from it and
                // caches that node under the Index() id. If no record is cached under that id,
                // this record is consumed and null is returned.
                ReferenceContext referenceContext = this._reader.ReadSystemClassRecord();
                CachedEntry cachedEntry;
                if (this._objects.TryGetValue(referenceContext.Depth(), out cachedEntry))
                {
                    DeserializedClass ins1 = DeserializedFactory.ToDeserialized(cachedEntry.GetRecord());
                    CachedEntry entry1 = new CachedEntry();
                    entry1.SetRecord(referenceContext);
                    entry1.SetInstance(ins1);
                    this._objects.Add(referenceContext.Index(), entry1);
                    // Member values are read against the earlier record's member list, not against
                    // this record.
                    this.LinkObject(ins1, cachedEntry.GetRecord() as ContextHolder);
                    return ins1;
                }
                break;
            case ReaderOperation.SystemClassWithMembers:
                ClassRecordWithId classRecord = this._reader.ReadClassRecord();
                DeserializedClass ins2 = DeserializedFactory.FromTypeInfo(classRecord.GetContext());
                // Member values follow the class record in the stream, so they are read right
                // away. The object is cached first, so a member record in this recursion that
                // takes its class from this id finds it.
                CachedEntry entry2 = new CachedEntry();
                entry2.SetRecord(classRecord);
                entry2.SetInstance(ins2);
                this._objects.Add(classRecord.GetContext().GetObjectId(), entry2);
                this.LinkObject(ins2, (ContextHolder)classRecord);
                return ins2;
            // Same pattern as the case above: the node is cached under its context's object id
            // before its members are read.
            case ReaderOperation.ClassWithMembers:
                ValueHolder valueHolder = this._reader.ReadSystemClassWithMembersRecord();
                DeserializedClass ins3 = DeserializedFactory.FromTypeInfo(valueHolder.GetContext());
                CachedEntry entry3 = new CachedEntry();
                entry3.SetRecord(valueHolder);
                entry3.SetInstance(ins3);
                this._objects.Add(valueHolder.GetContext().GetObjectId(), entry3);
                this.LinkObject(ins3, (ContextHolder)valueHolder);
                return ins3;
            case ReaderOperation.SystemClassWithMembersAndTypes:
                MethodCallRecord methodCall = this._reader.ReadMethodCallRecord();
                DeserializedClass ins4 = DeserializedFactory.FromTypeInfo(methodCall.GetContext());
                CachedEntry entry4 = new CachedEntry();
                entry4.SetRecord(methodCall);
                entry4.SetInstance(ins4);
                this._objects.Add(methodCall.GetContext().GetObjectId(), entry4);
                // Passing the record as ValueBase selects the overload that reads members
                // directly, without the ContextHolder check.
                this.LinkObject(ins4, (ValueBase)methodCall);
                return ins4;
            case ReaderOperation.ClassWithMembersAndTypes:
                CounterHolder methodReturn = this._reader.ReadMethodReturnRecord();
                DeserializedClass ins5 = DeserializedFactory.FromTypeInfo(methodReturn.GetContext());
                CachedEntry entry5 = new CachedEntry();
                entry5.SetRecord(methodReturn);
                entry5.SetInstance(ins5);
                this._objects.Add(methodReturn.GetContext().GetObjectId(), entry5);
                this.LinkObject(ins5, (ValueBase)methodReturn);
                return ins5;
            case ReaderOperation.BinaryObjectString:
                PrimitiveRecord primitiveRecord = this._reader.ReadBinaryObjectStringRecord();
                DeserializedPrimitive deserializedPrimitive = DeserializedFactory.ToDeserialized(primitiveRecord);
                CachedEntry entry6 = new CachedEntry();
                entry6.SetRecord(primitiveRecord);
                entry6.SetInstance(deserializedPrimitive);
                // The string is cached under its record's Size() value, so a reference carrying
                // that id can resolve to it. No further values are read.
                this._objects.Add(primitiveRecord.Size(), entry6);
                return deserializedPrimitive;
            case ReaderOperation.BinaryArray:
                ArrayRecord arrayRecord = this._reader.ReadBinaryArrayRecord();
                DeserializedClass ins7 = DeserializedFactory.ToDeserialized(arrayRecord);
                // Unlike the class cases, elements are read before the array is cached, so a
                // record among the elements that looks up this array's id does not find it yet.
                this.LinkObject(ins7, arrayRecord);
                CachedEntry entry7 = new CachedEntry();
                entry7.SetRecord(arrayRecord);
                entry7.SetInstance(ins7);
                this._objects.Add(arrayRecord.GetObjectId(), entry7);
                return ins7;
            case ReaderOperation.MemberPrimitiveTyped:
                // Returned as built and not cached, so no reference id can point at this value.
                return DeserializedFactory.ToDeserialized(this._reader.ReadObjectNullRecord());
            case ReaderOperation.MemberReference:
                return DeserializedFactory.ToDeserialized(this._reader.ReadObjectNullMultipleRecord());
            case ReaderOperation.ObjectNull:
                return DeserializedFactory.ToDeserialized(BinaryRecordReader.NullObject);
            case ReaderOperation.MessageEnd:
                // Returns null. Deserialize checks the flag only between its own top-level calls.
                this._messageEndEncountered = true;
                break;
            case ReaderOperation.BinaryLibrary:
                // The record is read and discarded; it yields no node.
                this._reader.ReadArrayRecord();
                break;
            case ReaderOperation.ObjectNullMultiple256:
                // A count of 3 makes this call return null and the next two InnerParse calls
                // return null without reading, so three nulls in all. A count of 1 leaves nothing
                // pending. A count of 0 or less leaves a value the check above ignores, yet this
                // record still yields one null.
                this._pendingNulls = this._reader.ReadMemberPrimitiveRecord().GetIndex() - 1;
                break;
            case ReaderOperation.ObjectNullMultiple:
                this._pendingNulls = this._reader.ReadMemberReferenceRecord().GetIndex() - 1;
                break;
            case ReaderOperation.ArraySinglePrimitive:
                // The node is cached, but no LinkObject call follows, so this reader reads no
                // element values after the record.
                ClassRecord objectArray = this._reader.ReadObjectArrayRecord();
                DeserializedClass ins15 = DeserializedFactory.ToDeserialized(objectArray);
                CachedEntry entry15 = new CachedEntry();
                entry15.SetRecord(objectArray);
                entry15.SetInstance(ins15);
                this._objects.Add(objectArray.GetHeader().GetObjectId(), entry15);
                return ins15;
            case ReaderOperation.ArraySingleObject:
                ArrayInfoRecord arrayInfo = this._reader.ReadArrayInfoRecord();
                DeserializedClass ins16 = DeserializedFactory.ToDeserialized(arrayInfo);
                // The single-object and single-string arrays are recast as one-rank BinaryArray
                // records by the overloads below, so one element loop serves every array kind.
                this.LinkObject(ins16, arrayInfo);
                CachedEntry entry16 = new CachedEntry();
                entry16.SetRecord(arrayInfo);
                entry16.SetInstance(ins16);
                this._objects.Add(arrayInfo.GetHeader().GetObjectId(), entry16);
                return ins16;
            case ReaderOperation.ArraySingleString:
                MethodCallArrayRecord callArray = this._reader.ReadMethodCallArrayRecord();
                DeserializedClass ins17 = DeserializedFactory.ToDeserialized(callArray);
                this.LinkObject(ins17, callArray);
                CachedEntry entry17 = new CachedEntry();
                entry17.SetRecord(callArray);
                entry17.SetInstance(ins17);
                this._objects.Add(callArray.GetHeader().GetObjectId(), entry17);
                return ins17;
            default:
                // An unknown tag throws, which ends the whole Deserialize call.
                throw new ArgumentOutOfRangeException();
        }
        // Reached by header, library, unmatched ClassWithId, MessageEnd and null-run records, none
        // of which yields a node.
        return null;
    }

    private void LinkObject(DeserializedClass ins, ContextHolder holder)
    {
        // Only holders that are also ValueBase carry member lists; any other holder adds no
        // members and reads nothing.
        ValueBase valueBase = holder as ValueBase;
        if (valueBase == null)
            return;
        this.LinkObject(ins, valueBase);
    }

    /// <summary>
    /// Reads one value per member in declared order, because the stream stores the values back to
    /// back after the class record. Primitive members are read inline with their type code; every
    /// other kind takes the next whole record from InnerParse. GetMembers and GetMemberNames share
    /// the index and must each hold at least GetMemberCount entries. A kind not listed below adds
    /// no member and reads nothing.
    /// </summary>
    private void LinkObject(DeserializedClass ins, ValueBase cls)
    {
        for (int index = 0; index < cls.GetContext().GetMemberCount(); ++index)
        {
            MemberBinding member = cls.GetMembers()[index];
            if (member.Kind() == BinaryElementKind.Primitive)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember1 = new DeserializedMember();
                deserializedMember1.SetName(cls.GetContext().GetMemberNames()[index]);
                TypeInfo type = deserializedMember1.Type;
                // The type code on the member's Owner names both the member's type and the value's
                // type, and tells ReadPrimitive what to read.
                PrimitiveTypeCode primitiveType = member.Owner().GetSecondaryRecord();
                type.Name = primitiveType.ToString();
                DeserializedMember deserializedMember2 = deserializedMember1;
                DeserializedPrimitive deserializedPrimitive = new DeserializedPrimitive();
                deserializedPrimitive.SetValue(this._reader.ReadPrimitive(member.Owner().GetSecondaryRecord()));
                TypeInfo type1 = deserializedPrimitive.Type;
                primitiveType = member.Owner().GetSecondaryRecord();
                type1.Name = primitiveType.ToString();
                deserializedMember2.SetValue((DeserializedInstance)deserializedPrimitive);
                members.Add((DeserializedInstance)deserializedMember1);
            }
            else if (member.Kind() == BinaryElementKind.SystemClass)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember = new DeserializedMember();
                deserializedMember.SetName(cls.GetContext().GetMemberNames()[index]);
                deserializedMember.Type.Name = member.Owner().GetLabel();
                // If an earlier member's record was an ObjectNullMultiple with count 3, this call
                // and the next non-primitive member's call both return null without reading. A
                // value that comes back as a DeserializedReference may be swapped for its target
                // later by ResolveReferences.
                deserializedMember.SetValue(this.InnerParse());
                members.Add((DeserializedInstance)deserializedMember);
            }
            else if (member.Kind() == BinaryElementKind.Class)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember = new DeserializedMember();
                deserializedMember.SetName(cls.GetContext().GetMemberNames()[index]);
                // The type name comes from the marker attached to the member's Owner.
                deserializedMember.Type.Name = member.Owner().GetMarker().Name();
                deserializedMember.SetValue(this.InnerParse());
                members.Add((DeserializedInstance)deserializedMember);
            }
            else if (member.Kind() == BinaryElementKind.String)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember3 = new DeserializedMember();
                deserializedMember3.SetName(cls.GetContext().GetMemberNames()[index]);
                TypeInfo type = deserializedMember3.Type;
                // String members are typed by the kind's own name, "String".
                type.Name = BinaryElementKind.String.ToString();
                DeserializedMember deserializedMember4 = deserializedMember3;
                DeserializedInstance deserializedInstance = this.InnerParse();
                deserializedMember4.SetValue(deserializedInstance);
                members.Add((DeserializedInstance)deserializedMember3);
            }
            else if (member.Kind() == BinaryElementKind.Object || member.Kind() == BinaryElementKind.ObjectArray)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember5 = new DeserializedMember();
                deserializedMember5.SetName(cls.GetContext().GetMemberNames()[index]);
                TypeInfo type = deserializedMember5.Type;
                // Object and ObjectArray members take the kind's own name as their type name.
                BinaryElementKind type2 = member.Kind();
                var kindName = type2.ToString();
                type.Name = kindName;
                DeserializedMember deserializedMember6 = deserializedMember5;
                DeserializedInstance deserializedInstance = this.InnerParse();
                deserializedMember6.SetValue(deserializedInstance);
                members.Add((DeserializedInstance)deserializedMember5);
            }
            else if (member.Kind() == BinaryElementKind.StringArray)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember = new DeserializedMember();
                deserializedMember.SetName(cls.GetContext().GetMemberNames()[index]);
                // For this kind TypeNames returns the kind name, "StringArray".
                deserializedMember.Type.Name = TypeNames.GetTypeName(member.Kind(), member.Owner());
                deserializedMember.SetValue(this.InnerParse());
                members.Add((DeserializedInstance)deserializedMember);
            }
            else if (member.Kind() == BinaryElementKind.PrimitiveArray)
            {
                Collection<DeserializedInstance> members = ins.Members;
                DeserializedMember deserializedMember = new DeserializedMember();
                deserializedMember.SetName(cls.GetContext().GetMemberNames()[index]);
                // Named by the element type code, the same name TypeNames gives for this kind.
                deserializedMember.Type.Name = member.Owner().GetSecondaryRecord().ToString();
                DeserializedMember deserializedMember7 = deserializedMember;
                DeserializedInstance deserializedInstance = this.InnerParse();
                deserializedMember7.SetValue(deserializedInstance);
                members.Add((DeserializedInstance)deserializedMember);
            }
        }
    }

    /// <summary>
    /// The element count is the product of the lengths over every rank. For example, lengths 3 and 4
    /// read 12 elements, named "0".."11".
    /// Kinds not listed add nothing and read nothing.
    /// </summary>
    private void LinkObject(DeserializedClass ins, ArrayRecord index)
    {
        // Rank 0 leaves count at 1, so one element is read. A zero length in any rank gives 0 and
        // reads nothing. GetLengths must hold at least GetRank entries.
        int count = 1;
        for (int rankIndex = 0; rankIndex < index.GetRank(); ++rankIndex)
            count *= index.GetLengths()[rankIndex];
        {
            for (int elementIndex = 0; elementIndex < count; ++elementIndex)
            {
                // The kind is the same for every element. Primitive elements are read inline;
                // every other element takes its own record from InnerParse.
                switch (index.GetElementKind())
                {
                    case BinaryElementKind.Primitive:
                        Collection<DeserializedInstance> members1 = ins.Members;
                        // Primitive elements get no name. An outer primitive typed by the type
                        // code wraps an inner primitive that holds the read value; TypeNames gives
                        // the inner one the same type code name.
                        DeserializedPrimitive deserializedPrimitive1 = new DeserializedPrimitive();
                        deserializedPrimitive1.Type.Name = index.GetAdditionalInfo().GetSecondaryRecord().ToString();
                        DeserializedPrimitive deserializedPrimitive2 = new DeserializedPrimitive();
                        deserializedPrimitive2.SetValue(this._reader.ReadPrimitive(index.GetAdditionalInfo().GetSecondaryRecord()));
                        deserializedPrimitive2.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedPrimitive1.SetValue(deserializedPrimitive2);
                        members1.Add((DeserializedInstance)deserializedPrimitive1);
                        break;
                    case BinaryElementKind.SystemClass:
                        Collection<DeserializedInstance> members2 = ins.Members;
                        DeserializedMember deserializedMember2 = new DeserializedMember();
                        // Elements are named by their position in the array.
                        deserializedMember2.SetName(elementIndex.ToString());
                        deserializedMember2.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedMember2.SetValue(this.InnerParse());
                        members2.Add((DeserializedInstance)deserializedMember2);
                        break;
                    case BinaryElementKind.Class:
                        Collection<DeserializedInstance> members3 = ins.Members;
                        DeserializedMember deserializedMember3 = new DeserializedMember();
                        deserializedMember3.SetName(elementIndex.ToString());
                        deserializedMember3.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedMember3.SetValue(this.InnerParse());
                        members3.Add((DeserializedInstance)deserializedMember3);
                        break;
                    case BinaryElementKind.String:
                        Collection<DeserializedInstance> members4 = ins.Members;
                        DeserializedMember deserializedMember4 = new DeserializedMember();
                        deserializedMember4.SetName(elementIndex.ToString());
                        deserializedMember4.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedMember4.SetValue(this.InnerParse());
                        members4.Add((DeserializedInstance)deserializedMember4);
                        break;
                    case BinaryElementKind.Object:
                    // Both kinds share one branch and get the kind's own name from TypeNames.
                    case BinaryElementKind.ObjectArray:
                        Collection<DeserializedInstance> members5 = ins.Members;
                        DeserializedMember deserializedMember5 = new DeserializedMember();
                        deserializedMember5.SetName(elementIndex.ToString());
                        deserializedMember5.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedMember5.SetValue(this.InnerParse());
                        members5.Add((DeserializedInstance)deserializedMember5);
                        break;
                    case BinaryElementKind.StringArray:
                        Collection<DeserializedInstance> members6 = ins.Members;
                        DeserializedMember deserializedMember6 = new DeserializedMember();
                        deserializedMember6.SetName(elementIndex.ToString());
                        deserializedMember6.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedMember6.SetValue(this.InnerParse());
                        members6.Add((DeserializedInstance)deserializedMember6);
                        break;
                    case BinaryElementKind.PrimitiveArray:
                        Collection<DeserializedInstance> members7 = ins.Members;
                        DeserializedMember deserializedMember7 = new DeserializedMember();
                        deserializedMember7.SetName(elementIndex.ToString());
                        deserializedMember7.Type.Name = TypeNames.GetTypeName(index.GetElementKind(), index.GetAdditionalInfo());
                        deserializedMember7.SetValue(this.InnerParse());
                        members7.Add((DeserializedInstance)deserializedMember7);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Recasts the header as a one-rank BinaryArray of Object elements with the header's length, so
    /// each element is read as its own record. For example, a length of 3 reads three records named
    /// "0", "1" and "2". No additional info is set, and TypeNames does not read it for Object.
    /// </summary>
    private void LinkObject(DeserializedClass ins, ArrayInfoRecord arrayInfo)
    {
        ArrayRecord arrayRecord = new ArrayRecord();
        arrayRecord.SetObjectId(arrayInfo.GetHeader().GetObjectId());
        arrayRecord.GetLengths().Add(arrayInfo.GetHeader().GetLength());
        arrayRecord.SetElementKind(BinaryElementKind.Object);
        arrayRecord.SetArrayKind(ArrayKind.Single);
        arrayRecord.SetRank(1);
        arrayRecord.SetValue(ReaderOperation.BinaryArray);
        this.LinkObject(ins, arrayRecord);
    }

    /// <summary>
    /// Same recast as above, but with String elements, so each element is still read as its own
    /// record via InnerParse.
    /// </summary>
    private void LinkObject(DeserializedClass ins, MethodCallArrayRecord callArray)
    {
        ArrayRecord arrayRecord = new ArrayRecord();
        arrayRecord.SetObjectId(callArray.GetHeader().GetObjectId());
        arrayRecord.GetLengths().Add(callArray.GetHeader().GetLength());
        arrayRecord.SetElementKind(BinaryElementKind.String);
        arrayRecord.SetArrayKind(ArrayKind.Single);
        arrayRecord.SetRank(1);
        arrayRecord.SetValue(ReaderOperation.BinaryArray);
        this.LinkObject(ins, arrayRecord);
    }

    /// <summary>
    /// Walks the tree depth-first and replaces each member whose value is a DeserializedReference with the
    /// node cached under its id. Only ids already present in objects resolve; others stay
    /// DeserializedReference. Calling this after the whole stream is read lets forward references resolve.
    /// A substituted node is not walked again, so reference cycles do not loop here.
    /// </summary>
    private static void ResolveReferences(DeserializedInstance instance, IDictionary<int, CachedEntry> objects)
    {
        // A class node is only a container: its members are walked, and the node itself is never
        // replaced.
        DeserializedClass deserializedClass = instance as DeserializedClass;
        if (deserializedClass != null)
        {
            foreach (DeserializedInstance child in deserializedClass.Members)
                BinaryRecordReader.ResolveReferences(child, objects);
            return;
        }
        DeserializedMember member = instance as DeserializedMember;
        // Nodes that are neither class nor member end the walk.
        if (member == null)
            return;
        object value = member.Value;
        DeserializedReference reference = value as DeserializedReference;
        if (reference != null)
        {
            CachedEntry entry;
            if (objects.TryGetValue(reference.GetReferenceId(), out entry))
                member.SetValue(entry.GetInstance());
        }
        else if (member.Value != null)
        {
            BinaryRecordReader.ResolveReferences(member.Value, objects);
        }
    }
}
