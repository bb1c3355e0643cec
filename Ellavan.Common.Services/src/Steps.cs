using System.Collections.Generic;

/// <summary>
/// The base class of the serialized values.
/// </summary>
internal abstract class SerializedValue
{
    #region Fields

    private ReaderOperation value;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <returns>The value.</returns>
    public ReaderOperation Value()
    {
        return this.value;
    }

    /// <summary>
    /// Sets the value.
    /// </summary>
    /// <param name="value">The value.</param>
    public void SetValue(ReaderOperation value)
    {
        this.value = value;
    }

    #endregion
}

/// <summary>
/// The ReferenceContext class.
/// </summary>
internal sealed class ReferenceContext : SerializedValue
{
    #region Fields

    private int index;
    private int depth;
    /// <summary>
    /// The items list is created once and is read-only as a field. Items() returns that same list,
    /// so callers add to it in place.
    /// </summary>
    private readonly List<object> items = new List<object>();

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ReferenceContext"/> class.
    /// </summary>
    public ReferenceContext()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the index.
    /// </summary>
    /// <returns>The index.</returns>
    public int Index()
    {
        return this.index;
    }

    /// <summary>
    /// Sets the index.
    /// </summary>
    /// <param name="index">The index.</param>
    public void SetIndex(int index)
    {
        this.index = index;
    }

    /// <summary>
    /// Gets the depth.
    /// </summary>
    /// <returns>The depth.</returns>
    public int Depth()
    {
        return this.depth;
    }

    /// <summary>
    /// Sets the depth.
    /// </summary>
    /// <param name="depth">The depth.</param>
    public void SetDepth(int depth)
    {
        this.depth = depth;
    }

    /// <summary>
    /// Gets the items.
    /// </summary>
    /// <returns>The items.</returns>
    public List<object> Items()
    {
        return this.items;
    }

    #endregion
}

/// <summary>
/// The PrimitiveRecord class.
/// </summary>
internal sealed class PrimitiveRecord : SerializedValue
{
    #region Fields

    private int size;
    private string text;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the size.
    /// </summary>
    /// <returns>The size.</returns>
    public int Size()
    {
        return this.size;
    }

    /// <summary>
    /// Sets the size.
    /// </summary>
    /// <param name="size">The size.</param>
    public void SetSize(int size)
    {
        this.size = size;
    }

    /// <summary>
    /// Gets the text.
    /// </summary>
    /// <returns>The text.</returns>
    public string Text()
    {
        return this.text;
    }

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="text">The text.</param>
    public void SetText(string text)
    {
        this.text = text;
    }

    #endregion
}

/// <summary>
/// The NamedRecord class.
/// </summary>
internal sealed class NamedRecord : SerializedValue
{
    #region Fields

    private int flags;
    private string label;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the flags.
    /// </summary>
    /// <returns>The flags.</returns>
    public int Flags()
    {
        return this.flags;
    }

    /// <summary>
    /// Sets the flags.
    /// </summary>
    /// <param name="flags">The flags.</param>
    public void SetFlags(int flags)
    {
        this.flags = flags;
    }

    /// <summary>
    /// Gets the label.
    /// </summary>
    /// <returns>The label.</returns>
    public string Label()
    {
        return this.label;
    }

    /// <summary>
    /// Sets the label.
    /// </summary>
    /// <param name="label">The label.</param>
    public void SetLabel(string label)
    {
        this.label = label;
    }

    #endregion
}

/// <summary>
/// The Descriptor class.
/// </summary>
internal sealed class Descriptor
{
    #region Fields

    private string name;
    private int rank;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <returns>The name.</returns>
    public string Name()
    {
        return this.name;
    }

    /// <summary>
    /// Sets the name.
    /// </summary>
    /// <param name="name">The name.</param>
    public void SetName(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Gets the rank.
    /// </summary>
    /// <returns>The rank.</returns>
    public int Rank()
    {
        return this.rank;
    }

    /// <summary>
    /// Sets the rank.
    /// </summary>
    /// <param name="rank">The rank.</param>
    public void SetRank(int rank)
    {
        this.rank = rank;
    }

    #endregion
}

/// <summary>
/// The MemberBinding class.
/// </summary>
internal sealed class MemberBinding
{
    #region Fields

    private BinaryElementKind kind;
    private SlotHolder owner;

    #endregion

    #region Methods

    /// <summary>
    /// Gets the kind.
    /// </summary>
    /// <returns>The kind.</returns>
    public BinaryElementKind Kind()
    {
        return this.kind;
    }

    /// <summary>
    /// Sets the kind.
    /// </summary>
    /// <param name="kind">The kind.</param>
    public void SetKind(BinaryElementKind kind)
    {
        this.kind = kind;
    }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <returns>The owner.</returns>
    public SlotHolder Owner()
    {
        return this.owner;
    }

    /// <summary>
    /// Sets the owner.
    /// </summary>
    /// <param name="owner">The owner.</param>
    public void SetOwner(SlotHolder owner)
    {
        this.owner = owner;
    }

    #endregion
}
