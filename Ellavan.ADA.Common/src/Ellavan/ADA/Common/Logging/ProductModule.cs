using System;

namespace Ellavan.ADA.Common.Logging
{
    /// <summary>
    /// Definition of Log modules
    /// </summary>
    [Flags]
    public enum ProductModule
    {
        /// <summary>
        /// Powers of two starting at 1, so modules combine as flags; there is no zero member.
        /// </summary>
        General = 1,
        DataBase = 2,
        SnapshotCompare = 4,
        SecurityLogEventCollection = 8,
        SecurityLogEventsProcessing = 16,
        AdministrativeLogEventCollection = 32,
        AdministrativeLogEventsProcessing = 64,
        // Module of the service itself (AALErrorsLoggerAdapter).
        Service = 128,
        // Modules whose errors Ellavan.ADA.Workflow's ErrorReportingHandler (026) checks by name.
        LogonActivity = 256,
        RealTimeLogonActivity = 512,
        MailboxAccess = 1024,
        PublicFolderAccess = 2048,
        // Module of the group policy collector (017).
        GP = 4096
    }
}
