/*
 * Turns a caught exception into a single service log record that carries the exception message and
 * the managed object name and source given at construction.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Workflow
{
    public class WorkflowExceptionHandler : IWorkflowExceptionHandler
    {
        private ILogger logger;
        private string source;
        private string managedObjectName;

        /// <summary>
        /// Values are stored as given, and the properties have private setters, so they stay fixed
        /// after construction.
        /// </summary>
        public WorkflowExceptionHandler(ILogger logger, string managedObjectName, string source)
        {
            this.logger = logger;
            ManagedObjectName = managedObjectName;
            Source = source;
        }

        protected virtual string EmailDeliveryFailedMessage => ResourceStrings.ErrorMessageFour();

        public void HandleError(Exception e)
        {
            // A ReportingHandlerException is logged as a warning rather than an error; the check
            // uses is, so its subclasses count too.
            if (e is ReportingHandlerException)
                this.logger.LogRecord(new ServiceRecord(e.Message, ManagedObjectName, Status.Warning, Source));
            else
                logger.LogRecord(new ServiceRecord(e.Message, ManagedObjectName, Status.Error, Source));
        }

        public string Source
        {
            get { return source; }
            private set { source = value; }
        }

        public string ManagedObjectName
        {
            get { return managedObjectName; }
            private set { managedObjectName = value; }
        }
    }
}
