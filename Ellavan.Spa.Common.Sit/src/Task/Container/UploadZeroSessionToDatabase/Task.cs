/*
 * Uploads the zero session through the arguments' database facade and records the outcome against
 * the container in the status registrator. Unavailable database resources become a cancellation,
 * and any other error is recorded instead of thrown.
 */
using System;

using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadZeroSessionToDatabase
{
	internal class Task : ITask<Arguments, Report>
	{
		
		/// <summary>
		/// Execution
		/// </summary>
		
		public void Execute(Arguments arguments, IStatusRegistrator statusRegistrator, Action<TaskResult, Report> onCompleted, System.Threading.CancellationToken ct)
		{
			ContainerTaskManager.Context context = default;
			DatabaseFacadeResourceNotAvailableException exception = default;
			Exception ex = default(Exception);
			try
			{
				arguments.DatabaseFacade.UploadZeroSession();
				context = ContainerTaskManager.Context.UploadZeroSessionToDatabase;
				statusRegistrator.AddContainerSucceeded(context.ToString(), arguments.ContainerId);
			}
			catch (DatabaseFacadeResourceNotAvailableException dbResEx)
			{
				exception = dbResEx;
				// Nothing is registered in this case; the original exception is kept as the inner
				// exception of the cancellation.
				throw new OperationCanceledException(exception.Message, exception);
			}
			catch (OperationCanceledException)
			{
				// This handler sits ahead of the general catch so that a cancellation propagates
				// instead of being registered as a container failure.
				throw;
			}
			catch (Exception exception1)
			{
				ex = exception1;
				context = ContainerTaskManager.Context.UploadZeroSessionToDatabase;
				statusRegistrator.AddContainerFailed(context.ToString(), arguments.ContainerId, ex);
			}
		}
	}
}
