using System;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd.Workflow
{
	/// <summary>
	/// Logs workflow failures for one managed object. A ReportingHandlerException is logged as a
	/// warning and everything else as an error.
	/// </summary>
	public class AzureAdExceptionHandler : IWorkflowExceptionHandler
	{
		private readonly ILogger _logger;

		public AzureAdExceptionHandler(ILogger logger, string managedObjectName, string source)
		{
			_logger = logger;
			ManagedObjectName = managedObjectName;
			Source = source;
		}

		protected virtual string EmailDeliveryFailedMessage => Resources.Resources.ChangeSummaryDeliveryFailed;

		public void HandleError(Exception exception)
		{
			var errorMessage = String.Format(Resources.Resources.AzureAuditDataProcessingError, exception.Message);

			// A reporting failure only downgrades the severity; the same message text is used
			// either way.
			if (exception is ReportingHandlerException)
			{
				_logger.LogRecord(new ServiceRecord(errorMessage, ManagedObjectName, Status.Warning, Source));
				return;
			}
			
			_logger.LogRecord(new ServiceRecord(errorMessage, ManagedObjectName, Status.Error, Source));
		}

        public string Source { get; private set; }

        public string ManagedObjectName { get; private set; }

    }
}
