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
        CriticalError = 8,
        /// <summary>
        /// The name other versions' callers give an error record (017, 026, 102 log exceptions
        /// with it; 030 and 113 read it beside Error): the same value, so it is reported as one.
        /// </summary>
        Failed = Error,
        /// <summary>
        /// The status 030's WorkflowStatusConverter (and 026) give a run that completed: the lowest
        /// severity, reported as Information.
        /// </summary>
        Success = Information,
        /// <summary>
        /// More names other versions' callers give an error record (011 and 017 log failures and
        /// exceptions with them): the same value as Error.
        /// </summary>
        Failure = Error,
        Fail = Error,
        error = Error,
        Exception = Error,
        /// <summary>
        /// The name 011's AutoAuditStep gives a failure that stops the audit: CriticalError.
        /// </summary>
        CriticalFailure = CriticalError,
        // 113's name for the same (StateInTimeWorkflowExecutor counts it beside Error).
        Critical = CriticalError,
        /// <summary>
        /// The names 011's summary-report filters (ServiceRecordFilterFactory and the error and
        /// warning status filters) select records by: the same values without the prefix.
        /// </summary>
        StatusSuccess = Information,
        StatusWarning = Warning,
        StatusError = Error,
        StatusCriticalError = CriticalError,
        /// <summary>
        /// 011's names: AuditStepRunner logs the audit settings it found not configured as
        /// Incompleted (the step goes on, so a warning), and MainInterface reads Forbidden (access
        /// denied) beside Error. Aliases, not new flags: UpdateStatus ranks statuses by value, and
        /// a new bit would rank above CriticalError.
        /// </summary>
        Incompleted = Warning,
        Forbidden = Error,
        // The group policy collector (017) reports a run that ended with errors.
        RunningWithErrors = Warning
    }
}
