using System;

/// <summary>
///     Параметры события с контекстом.
/// </summary>
public sealed class HostContextEventArgs : EventArgs
{
    /// <summary>
    /// Holds the run record passed at construction; it is returned as is, and null is not rejected.
    /// </summary>
    private readonly RunRecord _context;

    /// <summary>
    ///     Конструктор.
    /// </summary>
    public HostContextEventArgs(RunRecord context)
    {
        _context = context;
    }

    /// <summary>
    ///     Получить контекст.
    /// </summary>
    /// <returns>Контекст.</returns>
    public RunRecord GetContext()
    {
        return _context;
    }
}
