using System;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its callers. Higher values are more severe
    /// (CollectorEventLogger.UpdateStatus compares them); the values are those of the same enum in
    /// NOMBA.Logging (098).
    /// </summary>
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
