/// <summary>
/// Single-method contract for anything that exposes a Refresh operation.
/// </summary>
internal interface IRefreshable
{
    void Refresh();
}
