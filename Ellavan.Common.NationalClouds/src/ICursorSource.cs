/// <summary>
/// Contract for any object that can hand out an ICursor.
/// </summary>
internal interface ICursorSource
{
    ICursor GetCursor();
}
