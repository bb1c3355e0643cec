using System.Diagnostics.CodeAnalysis;
using Ellavan.Common.Services.IO;

/// <summary>
/// The BufferContext class.
/// </summary>
[SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance",
    Justification = "To avoid spaghetti code.")]
internal sealed class BufferContext : IBufferContextInfo
{
    #region Fields
    private long position;
    private string name;
    private BufferContextState state;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="BufferContext"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    public BufferContext(string name)
    {
        // A new context starts Open at position zero.
        this.SetState(BufferContextState.Open);
        this.SetName(name);
    }

    #endregion

    #region IBufferContextInfo implementation

    /// <summary>
    /// Gets the Name.
    /// </summary>
    public string Name
    {
        get { return this.name; }
    }

    /// <summary>
    /// Sets the Name.
    /// </summary>
    private void SetName(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Gets the bookmark.
    /// </summary>
    /// <returns>Bookmark.</returns>
    public Bookmark Bookmark
    {
        // Each get returns a new Bookmark built from the stored position. The setter keeps only
        // the bookmark's Position.
        get { return new Bookmark(this.position); }
        set { this.position = value.Position; }
    }

    /// <summary>
    /// Releases the context.
    /// </summary>
    public void Release()
    {
        // Release rewinds the position to zero as well as changing the state. Close changes only
        // the state and keeps the position.
        this.position = 0;
        this.SetState(BufferContextState.Released);
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    /// <returns>BufferContextState.</returns>
    public BufferContextState State
    {
        get { return this.state; }
    }

    /// <summary>
    /// Sets the state.
    /// </summary>
    /// <param name="state">The state.</param>
    private void SetState(BufferContextState state)
    {
        this.state = state;
    }

    /// <summary>
    /// Closes the context.
    /// </summary>
    public void Close()
    {
        this.SetState(BufferContextState.Closed);
    }

    #endregion
}
