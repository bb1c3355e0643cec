using System;

namespace Ellavan.O365.Teams.Common
{
    /// <summary>
    /// Values are single bits so that several outcomes can be OR-ed into one code; None is the zero
    /// value.
    /// </summary>
    [Flags]
    public enum CompletionCode : uint
    {
        None = 0x0000,

        Success = 0x0001,

        Warning = 0x0002,

        Error   = 0x0004,

        Init    = 0x0008,

        Cancelled = 0x0010,

        InvalidConfiguration = 0x0020,

        /// <summary>
        /// An error (warning) outside the collector's own handling: it carries the Error
        /// (Warning) bit as well, so the plain tests for Error and Warning still see it.
        /// </summary>
        CollectorCommonError = 0x0040 | Error,

        CollectorCommonWarning = 0x0080 | Warning,

        /// <summary>
        /// A warning about the connection to the service, kept apart from the stored results.
        /// </summary>
        ConnectionWarning = 0x0100 | Warning
    }
}
