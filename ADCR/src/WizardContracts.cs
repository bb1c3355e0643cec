/*
 * Declares the delegates, restore mode enum and interfaces that the wizard's pages, page cursors,
 * event sources and host work with. Interfaces without a modifier are internal, while the
 * delegates, enum and the rest are public.
 */
using System;
using System.Windows.Forms;

public delegate void WizardEventHandler(object sender, PageEventArgs e);

public delegate void NavigatingEventHandler(object sender, PageNavigationEventArgs e);

public delegate void StepChangeHandler<T>(IEventSource<T> source, StepChangeEventArgs<T> e);

/// <summary>
/// Explicit values 0 and 1 keep each mode's number fixed if members are reordered or added.
/// </summary>
public enum RestoreMode
{
    RestoreFromSnapshots = 0,
    RestoreFromTombstone = 1,
}

interface IPageInfo
{
    string GetTitle();
    string GetDescription();
}

interface IPageSource
{
    IPageCursor2 CreateCursor();
}

public interface IEventSource<T>
{
    void Invoke(Action<T> action, T argument);
    void AddHandler(StepChangeHandler<T> handler);
    void RemoveHandler(StepChangeHandler<T> handler);
    /// <summary>
    /// Watchers are registered and removed separately from handlers, through the same
    /// StepChangeHandler signature.
    /// </summary>
    void AddWatcher(StepChangeHandler<T> handler);
    void RemoveWatcher(StepChangeHandler<T> handler);
}

public interface IHelpSource
{
    string GetHelpText();
}

interface IResettable
{
    void Reset();
}

public interface IWizardHost
{
    string GetCaption();
    void SetCaption(string caption);
    string GetSubtitle();
    void SetSubtitle(string subtitle);
    IWin32Window GetOwner();
    void SetOwner(IWin32Window owner);
    void Refresh();
    void Validate();
    bool CanFinish();
}

/// <summary>
/// Adds a message box call that takes an owner window, on top of the event source members.
/// </summary>
public interface IStepEventSource<T> : IEventSource<T>
{
    void ShowMessage(string text, string caption, IWin32Window owner);
}

interface IPageCursor<T> : IPageCursor2, IResettable
{
    /// <summary>
    /// new hides the object-returning GetCurrent of IPageCursor2 with a typed one, so an
    /// implementer must supply both versions.
    /// </summary>
    new T GetCurrent();
}

interface ICursorSource<T> : IPageSource
{
    /// <summary>
    /// Returns a typed cursor, so callers can move through pages without casting from object.
    /// </summary>
    IPageCursor<T> GetEnumerator();
}

interface IPageCursor2
{
    bool IsValid();
    object GetCurrent();
    void MoveReset();
}
