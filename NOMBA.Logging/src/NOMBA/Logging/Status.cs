/*
 * Severity levels as distinct bits, so values combine, e.g. Warning | Error = 6.
 */
namespace NOMBA.Logging
{
    using System;

    [Flags]
    [Serializable]
    public enum Status
    {
        Information = 1,
        Warning = 2,
        Error = 4,
        CriticalError = 8
    }
}
