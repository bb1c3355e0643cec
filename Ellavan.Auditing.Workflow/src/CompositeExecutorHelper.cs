/*
 * Derives a component result from the records an ILoggerReader holds. Any Failed or Error record
 * makes the result Failed; otherwise any Warning makes it CompletedPartially; otherwise it is
 * Completed with a success text from the caller, which defaults to the timestamped processed
 * message. CreateStatusWorkItem wraps this in an ActionWorkItem that hands the result to a
 * WorkflowResultStatusManager. As a result, the log is read when the work item runs, not when it
 * is created.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Workflow
{
    public class CompositeExecutorHelper
    {
        private static string AllCompleted()
        {
            return String.Format(Resources.Messages.CompositeExecutor_YesterdaysActivity_Processed, DateTime.Now);
        }

        public static WorkflowComponentExecutionResult GetStatus(ILoggerReader logger)
        {
            return GetStatus(logger, AllCompleted);
        }

        public static WorkflowComponentExecutionResult GetStatus(ILoggerReader logger, Func<string> successDescriptionProvider)
        {
            var errorMessages = logger
                .GetRecords(e => e.Status == Status.Failed || e.Status == Status.Error)
                .Select(e => e.Message)
                .ToList();

            var warningMessages = logger
                .GetRecords(e => e.Status == Status.Warning)
                .Select(e => e.Message)
                .ToList();

            string description;
            WorkflowComponentStatus status;

            if (errorMessages.Any())
            {
                // Aggregate without a seed joins by newline with no leading separator, so "x" and
                // "y" give "x", a newline, then "y". It would throw on an empty list, which the
                // Any check rules out.
                description = errorMessages.Aggregate((e, x) => e + Environment.NewLine + x);
                status = WorkflowComponentStatus.Failed;
            }
            else if (warningMessages.Any())
            {
                description = warningMessages.Aggregate((e, x) => e + Environment.NewLine + x);
                status = WorkflowComponentStatus.CompletedPartially;
            }
            else
            {
                // With a null provider the description stays null while the status is still
                // Completed.
                description = successDescriptionProvider?.Invoke();
                status = WorkflowComponentStatus.Completed;
            }

            return new WorkflowComponentExecutionResult
            {
                Status = status,
                Description = description
            };
        }

        public static IWorkItem CreateStatusWorkItem(WorkflowResultStatusManager statusManager, ILoggerReader logger)
        {
            return CreateStatusWorkItem(statusManager, logger, AllCompleted);
        }

        public static IWorkItem CreateStatusWorkItem(WorkflowResultStatusManager statusManager, ILoggerReader logger, Func<string> successDescriptionProvider)
        {
            return new ActionWorkItem(
                () =>
                {
                    // A failure in reading the log or setting the status is traced and then
                    // rethrown, so the work item itself still fails.
                    try
                    {
                        WorkflowComponentExecutionResult result = GetStatus(logger, successDescriptionProvider);
                        statusManager.SetStatus(result);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(Resources.Messages.CompositeExecutor_Status_Error_Occured, e);
                        throw;
                    }
                });
        }
    }
}
