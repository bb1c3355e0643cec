using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// Reads the records of a binary serialization stream one by one.
/// The underlying stream is not disposed by this reader.
/// </summary>
internal sealed class BinaryStreamReader
{
    /// <summary>
    /// Every read advances one shared stream position, so the methods must be called in the order
    /// the records appear.
    /// </summary>
    private BinaryReader reader;

    public BinaryStreamReader(Stream stream)
    {
        // The wrapper keeps the caller's stream open when this reader is disposed, matching the
        // class contract.
        this.reader = new BinaryReader(new Ellavan.Common.Services.IO.NonDisposableStreamWrapper(stream));
    }

    public ReaderOperation ReadRecordTypeEnum()
    {
        // The byte is cast without a range check, so an unknown value gives an undefined enum
        // value, not an exception. At end of stream ReadByte throws EndOfStreamException.
        return (ReaderOperation)this.reader.ReadByte();
    }

    public QuadIntHolder ReadClassWithMembersRecord()
    {
        QuadIntHolder record = new QuadIntHolder();
        record.SetValue(ReaderOperation.SerializedStreamHeader);
        record.SetFirst(this.reader.ReadInt32());
        record.SetSecond(this.reader.ReadInt32());
        record.SetThird(this.reader.ReadInt32());
        record.SetFourth(this.reader.ReadInt32());
        return record;
    }

    public ReferenceContext ReadSystemClassRecord()
    {
        ReferenceContext record = new ReferenceContext();
        record.SetValue(ReaderOperation.ClassWithId);
        record.SetIndex(this.reader.ReadInt32());
        record.SetDepth(this.reader.ReadInt32());
        return record;
    }

    public ClassRecordWithId ReadClassRecord()
    {
        ClassRecordWithId record = new ClassRecordWithId();
        record.SetValue(ReaderOperation.SystemClassWithMembers);
        record.SetClassInfo(this.ReadClassInfo());
        return record;
    }

    public ValueHolder ReadSystemClassWithMembersRecord()
    {
        ValueHolder record = new ValueHolder();
        record.SetValue(ReaderOperation.ClassWithMembers);
        record.SetClassInfo(this.ReadClassInfo());
        record.SetCount(this.reader.ReadInt32());
        return record;
    }

    public MethodCallRecord ReadMethodCallRecord()
    {
        MethodCallRecord record = new MethodCallRecord();
        record.SetValue(ReaderOperation.SystemClassWithMembersAndTypes);
        record.SetClassInfo(this.ReadClassInfo());
        record.GetMembers().AddRange(this.ReadMemberEntries(record.GetContext()));
        return record;
    }

    public CounterHolder ReadMethodReturnRecord()
    {
        CounterHolder record = new CounterHolder();
        record.SetValue(ReaderOperation.ClassWithMembersAndTypes);
        record.SetClassInfo(this.ReadClassInfo());
        record.GetMembers().AddRange(this.ReadMemberEntries(record.GetContext()));
        record.SetCounter(this.reader.ReadInt32());
        return record;
    }

    public ExecutionContext ReadClassInfo()
    {
        ExecutionContext classInfo = new ExecutionContext();
        classInfo.SetObjectId(this.reader.ReadInt32());
        // ReadString expects a 7-bit encoded length prefix followed by UTF-8 bytes.
        classInfo.SetName(this.reader.ReadString());
        classInfo.SetMemberCount(this.reader.ReadInt32());
        // The count comes from the stream. Zero or negative reads no names, and a count larger
        // than the data throws EndOfStreamException.
        for (int i = 0; i < classInfo.GetMemberCount(); i++)
        {
            classInfo.GetMemberNames().Add(this.reader.ReadString());
        }

        return classInfo;
    }

    /// <summary>
    /// All kind bytes for the class come first, then the extra type info for each member in the
    /// same order. Interleaving the two loops would misalign the stream.
    /// </summary>
    public IList<MemberBinding> ReadMemberEntries(ExecutionContext classInfo)
    {
        List<MemberBinding> bindings = new List<MemberBinding>();
        for (int i = 0; i < classInfo.GetMemberCount(); i++)
        {
            MemberBinding binding = new MemberBinding();
            binding.SetKind((BinaryElementKind)this.reader.ReadByte());
            bindings.Add(binding);
        }

        foreach (MemberBinding binding in bindings)
        {
            binding.SetOwner(this.ReadMemberTypeInfo(binding.Kind()));
        }

        return bindings;
    }

    /// <summary>
    /// Primitive and PrimitiveArray carry a one-byte type code, SystemClass a name, and Class a
    /// name and an Int32. The other listed kinds carry nothing, and any unlisted kind throws.
    /// </summary>
    public SlotHolder ReadMemberTypeInfo(BinaryElementKind kind)
    {
        SlotHolder holder = new SlotHolder();
        switch (kind)
        {
            case BinaryElementKind.Primitive:
                holder.SetSecondaryRecord((PrimitiveTypeCode)this.reader.ReadByte());
                return holder;
            case BinaryElementKind.SystemClass:
                holder.SetLabel(this.reader.ReadString());
                return holder;
            case BinaryElementKind.Class:
                Descriptor descriptor = new Descriptor();
                descriptor.SetName(this.reader.ReadString());
                descriptor.SetRank(this.reader.ReadInt32());
                holder.SetMarker(descriptor);
                return holder;
            case BinaryElementKind.PrimitiveArray:
                holder.SetSecondaryRecord((PrimitiveTypeCode)this.reader.ReadByte());
                return holder;
            case BinaryElementKind.String:
            case BinaryElementKind.Object:
            case BinaryElementKind.ObjectArray:
            case BinaryElementKind.StringArray:
                return holder;
            default:
                throw new ArgumentOutOfRangeException(StringLookup.GetString(-1813147804), kind, null);
        }
    }

    public PrimitiveRecord ReadBinaryObjectStringRecord()
    {
        PrimitiveRecord record = new PrimitiveRecord();
        record.SetValue(ReaderOperation.BinaryObjectString);
        record.SetSize(this.reader.ReadInt32());
        record.SetText(this.reader.ReadString());
        return record;
    }

    public ArrayRecord ReadBinaryArrayRecord()
    {
        ArrayRecord record = new ArrayRecord();
        record.SetValue(ReaderOperation.BinaryArray);
        record.SetObjectId(this.reader.ReadInt32());
        record.SetArrayKind((ArrayKind)this.reader.ReadByte());
        record.SetRank(this.reader.ReadInt32());
        // Rank is read from the stream and bounds both loops, so lengths and lower bounds each
        // hold exactly Rank values.
        for (int i = 0; i < record.GetRank(); i++)
        {
            record.GetLengths().Add(this.reader.ReadInt32());
        }

        // Lower bounds are present only for the offset kinds; other arrays store lengths alone.
        if (record.GetArrayKind() == ArrayKind.SingleOffset
            || record.GetArrayKind() == ArrayKind.JaggedOffset
            || record.GetArrayKind() == ArrayKind.RectangularOffset)
        {
            for (int i = 0; i < record.GetRank(); i++)
            {
                record.GetLowerBounds().Add(this.reader.ReadInt32());
            }
        }

        // The element kind must be read before its type info, which depends on it.
        record.SetElementKind((BinaryElementKind)this.reader.ReadByte());
        record.SetAdditionalInfo(this.ReadMemberTypeInfo(record.GetElementKind()));
        return record;
    }

    public ReferenceHolder ReadObjectNullRecord()
    {
        ReferenceHolder record = new ReferenceHolder();
        record.SetValue(ReaderOperation.MemberPrimitiveTyped);
        record.SetTarget((PrimitiveTypeCode)this.reader.ReadByte());
        // The type code just read decides the value's size, so these two reads cannot be swapped.
        record.SetState(this.ReadPrimitive(record.GetTarget()));
        return record;
    }

    public ObjectNullMultipleRecord ReadObjectNullMultipleRecord()
    {
        ObjectNullMultipleRecord record = new ObjectNullMultipleRecord();
        record.SetValue(ReaderOperation.MemberReference);
        record.SetReferenceId(this.reader.ReadInt32());
        return record;
    }

    public NamedRecord ReadArrayRecord()
    {
        NamedRecord record = new NamedRecord();
        record.SetValue(ReaderOperation.BinaryLibrary);
        record.SetFlags(this.reader.ReadInt32());
        record.SetLabel(this.reader.ReadString());
        return record;
    }

    public IndexHolder ReadMemberReferenceRecord()
    {
        IndexHolder record = new IndexHolder();
        record.SetValue(ReaderOperation.ObjectNullMultiple);
        record.SetIndex(this.reader.ReadInt32());
        return record;
    }

    public IndexHolder ReadMemberPrimitiveRecord()
    {
        IndexHolder record = new IndexHolder();
        record.SetValue(ReaderOperation.ObjectNullMultiple256);
        // This form stores the index in one byte, so it ranges from 0 to 255.
        record.SetIndex(this.reader.ReadByte());
        return record;
    }

    public ClassRecord ReadObjectArrayRecord()
    {
        ClassRecord record = new ClassRecord();
        record.SetValue(ReaderOperation.ArraySinglePrimitive);
        record.SetHeader(this.ReadRecordHeader());
        record.SetPrimitiveType((PrimitiveTypeCode)this.reader.ReadByte());
        // ValueB of the header is the element count. The type byte sits between the header and the
        // values.
        record.GetMembers().AddRange(this.ReadPrimitiveList(record.GetPrimitiveType(), record.GetHeader().GetLength()));
        return record;
    }

    public ArrayInfoRecord ReadArrayInfoRecord()
    {
        ArrayInfoRecord record = new ArrayInfoRecord();
        record.SetValue(ReaderOperation.ArraySingleObject);
        record.SetHeader(this.ReadRecordHeader());
        return record;
    }

    public MethodCallArrayRecord ReadMethodCallArrayRecord()
    {
        MethodCallArrayRecord record = new MethodCallArrayRecord();
        record.SetValue(ReaderOperation.ArraySingleString);
        record.SetHeader(this.ReadRecordHeader());
        return record;
    }

    public DualIntHolder ReadRecordHeader()
    {
        DualIntHolder header = new DualIntHolder();
        header.SetObjectId(this.reader.ReadInt32());
        header.SetLength(this.reader.ReadInt32());
        return header;
    }

    public IList<object> ReadPrimitiveList(PrimitiveTypeCode type, int count)
    {
        List<object> values = new List<object>();
        // A zero or negative count returns an empty list without reading.
        for (int i = 0; i < count; i++)
        {
            values.Add(this.ReadPrimitive(type));
        }

        return values;
    }

    public object ReadPrimitive(PrimitiveTypeCode type)
    {
        switch (type)
        {
            case PrimitiveTypeCode.Boolean:
                return this.reader.ReadBoolean();
            case PrimitiveTypeCode.Byte:
                return this.reader.ReadByte();
            case PrimitiveTypeCode.Char:
                // Reads one UTF-8 character, which can take more than one byte.
                return this.reader.ReadChar();
            case PrimitiveTypeCode.DateTime:
                // The 64-bit value carries both ticks and DateTimeKind; an out-of-range value
                // throws ArgumentException.
                return DateTime.FromBinary(this.reader.ReadInt64());
            case PrimitiveTypeCode.Decimal:
                return decimal.Parse(this.reader.ReadString(), CultureInfo.InvariantCulture);
            case PrimitiveTypeCode.Double:
                return this.reader.ReadDouble();
            case PrimitiveTypeCode.Int16:
                return this.reader.ReadInt16();
            case PrimitiveTypeCode.Int32:
                return this.reader.ReadInt32();
            case PrimitiveTypeCode.Int64:
                return this.reader.ReadInt64();
            case PrimitiveTypeCode.SByte:
                return this.reader.ReadSByte();
            case PrimitiveTypeCode.Single:
                return this.reader.ReadSingle();
            case PrimitiveTypeCode.String:
                return this.reader.ReadString();
            case PrimitiveTypeCode.TimeSpan:
                // Ticks are 100 ns units, so 10,000,000 gives one second.
                return TimeSpan.FromTicks(this.reader.ReadInt64());
            case PrimitiveTypeCode.UInt16:
                return this.reader.ReadUInt16();
            case PrimitiveTypeCode.UInt32:
                return this.reader.ReadUInt32();
            case PrimitiveTypeCode.UInt64:
                return this.reader.ReadUInt64();
            // These codes read nothing from the stream and yield null.
            case PrimitiveTypeCode.Invalid:
            case PrimitiveTypeCode.Currency:
            case PrimitiveTypeCode.Null:
                return null;
            default:
                throw new ArgumentOutOfRangeException(StringLookup.GetString(-1813147781), type, null);
        }
    }
}
