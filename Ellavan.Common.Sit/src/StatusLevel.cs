namespace Ellavan.Common.Sit
{
    /// <summary>
    /// Values increase with severity, so levels can be compared numerically to find the worst.
    /// </summary>
    public enum StatusLevel
    {
        None = 0,
        Succeeded = 1,
        // Other names the callers use for Succeeded (063, 059).
        Success = Succeeded,
        OK = Succeeded,
        // 060 names Succeeded Successful (and Information where it records nothing), Error Failed.
        Successful = Succeeded,
        Information = Succeeded,
        Warning = 2,
        Error = 3,
        Failed = Error
    }
}
