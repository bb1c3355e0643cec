// Record types of the binary serialization stream (MS-NRBF) that BinaryStreamReader reads and
// BinaryRecordReader turns into a tree. Written from their callers: the enum values are the
// numbers the format gives them.
using System.Collections.Generic;

/// <summary>
/// The record type byte that starts every record.
/// </summary>
internal enum ReaderOperation
{
    SerializedStreamHeader = 0,
    ClassWithId = 1,
    SystemClassWithMembers = 2,
    ClassWithMembers = 3,
    SystemClassWithMembersAndTypes = 4,
    ClassWithMembersAndTypes = 5,
    BinaryObjectString = 6,
    BinaryArray = 7,
    MemberPrimitiveTyped = 8,
    MemberReference = 9,
    ObjectNull = 10,
    MessageEnd = 11,
    BinaryLibrary = 12,
    ObjectNullMultiple256 = 13,
    ObjectNullMultiple = 14,
    ArraySinglePrimitive = 15,
    ArraySingleObject = 16,
    ArraySingleString = 17,
    MethodCall = 21,
    MethodReturn = 22
}

/// <summary>
/// The kind of a member or array element.
/// </summary>
internal enum BinaryElementKind
{
    Primitive = 0,
    String = 1,
    Object = 2,
    SystemClass = 3,
    Class = 4,
    ObjectArray = 5,
    StringArray = 6,
    PrimitiveArray = 7
}

internal enum PrimitiveTypeCode
{
    Invalid = 0,
    Boolean = 1,
    Byte = 2,
    Char = 3,
    Currency = 4,
    Decimal = 5,
    Double = 6,
    Int16 = 7,
    Int32 = 8,
    Int64 = 9,
    SByte = 10,
    Single = 11,
    TimeSpan = 12,
    DateTime = 13,
    UInt16 = 14,
    UInt32 = 15,
    UInt64 = 16,
    Null = 17,
    String = 18
}

internal enum ArrayKind
{
    Single = 0,
    Jagged = 1,
    Rectangular = 2,
    SingleOffset = 3,
    JaggedOffset = 4,
    RectangularOffset = 5
}

/// <summary>
/// Object id, member count and member names of a class record.
/// </summary>
internal sealed class ExecutionContext
{
    private readonly List<string> memberNames = new List<string>();
    private int objectId;
    private string name;
    private int memberCount;

    public int GetObjectId() => this.objectId;

    public void SetObjectId(int value) => this.objectId = value;

    public string GetName() => this.name;

    public void SetName(string value) => this.name = value;

    public int GetMemberCount() => this.memberCount;

    public void SetMemberCount(int value) => this.memberCount = value;

    public List<string> GetMemberNames() => this.memberNames;
}

/// <summary>
/// A record that carries class info.
/// </summary>
internal abstract class ContextHolder : SerializedValue
{
    private ExecutionContext context;

    public ExecutionContext GetContext() => this.context;

    public void SetClassInfo(ExecutionContext value) => this.context = value;
}

/// <summary>
/// A class record that also carries the type of each member, so its values can be read.
/// </summary>
internal abstract class ValueBase : ContextHolder
{
    private readonly List<MemberBinding> members = new List<MemberBinding>();

    public List<MemberBinding> GetMembers() => this.members;
}

/// <summary>SystemClassWithMembers.</summary>
internal sealed class ClassRecordWithId : ContextHolder
{
}

/// <summary>ClassWithMembers: class info and library id.</summary>
internal sealed class ValueHolder : ContextHolder
{
    private int count;

    public void SetCount(int value) => this.count = value;
}

/// <summary>SystemClassWithMembersAndTypes.</summary>
internal sealed class MethodCallRecord : ValueBase
{
}

/// <summary>ClassWithMembersAndTypes: members with types and library id.</summary>
internal sealed class CounterHolder : ValueBase
{
    private int counter;

    public void SetCounter(int value) => this.counter = value;
}

/// <summary>SerializedStreamHeader: root id, header id, major and minor version.</summary>
internal sealed class QuadIntHolder : SerializedValue
{
    private int first;
    private int second;
    private int third;
    private int fourth;

    public void SetFirst(int value) => this.first = value;

    public void SetSecond(int value) => this.second = value;

    public void SetThird(int value) => this.third = value;

    public void SetFourth(int value) => this.fourth = value;
}

/// <summary>BinaryArray.</summary>
internal sealed class ArrayRecord : SerializedValue
{
    private readonly List<int> lengths = new List<int>();
    private readonly List<int> lowerBounds = new List<int>();
    private int objectId;
    private ArrayKind arrayKind;
    private int rank;
    private BinaryElementKind elementKind;
    private SlotHolder additionalInfo;

    public int GetObjectId() => this.objectId;

    public void SetObjectId(int value) => this.objectId = value;

    public ArrayKind GetArrayKind() => this.arrayKind;

    public void SetArrayKind(ArrayKind value) => this.arrayKind = value;

    public int GetRank() => this.rank;

    public void SetRank(int value) => this.rank = value;

    public List<int> GetLengths() => this.lengths;

    public List<int> GetLowerBounds() => this.lowerBounds;

    public BinaryElementKind GetElementKind() => this.elementKind;

    public void SetElementKind(BinaryElementKind value) => this.elementKind = value;

    public SlotHolder GetAdditionalInfo() => this.additionalInfo;

    public void SetAdditionalInfo(SlotHolder value) => this.additionalInfo = value;
}

/// <summary>MemberPrimitiveTyped: a type code and the value read for it.</summary>
internal sealed class ReferenceHolder : SerializedValue
{
    private PrimitiveTypeCode target;
    private object state;

    public PrimitiveTypeCode GetTarget() => this.target;

    public void SetTarget(PrimitiveTypeCode value) => this.target = value;

    public object GetState() => this.state;

    public void SetState(object value) => this.state = value;
}

/// <summary>MemberReference: the id of the object referred to.</summary>
internal sealed class ObjectNullMultipleRecord : SerializedValue
{
    private int referenceId;

    public int GetReferenceId() => this.referenceId;

    public void SetReferenceId(int value) => this.referenceId = value;
}

/// <summary>ObjectNullMultiple and ObjectNullMultiple256: the null count.</summary>
internal sealed class IndexHolder : SerializedValue
{
    private int index;

    public int GetIndex() => this.index;

    public void SetIndex(int value) => this.index = value;
}

/// <summary>ObjectNull.</summary>
internal sealed class NullValueMarker : SerializedValue
{
}

/// <summary>Array header: object id and length.</summary>
internal sealed class DualIntHolder
{
    private int objectId;
    private int length;

    public int GetObjectId() => this.objectId;

    public void SetObjectId(int value) => this.objectId = value;

    public int GetLength() => this.length;

    public void SetLength(int value) => this.length = value;
}

/// <summary>ArraySingleObject.</summary>
internal sealed class ArrayInfoRecord : RecordBase
{
}

/// <summary>ArraySingleString.</summary>
internal sealed class MethodCallArrayRecord : RecordBase
{
}
