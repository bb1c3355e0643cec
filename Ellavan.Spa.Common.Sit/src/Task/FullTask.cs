using System;
using Ellavan.Spa.Common.Sit.Task.Helper;

namespace Ellavan.Spa.Common.Sit.Task
{
	/// <summary>
	/// A Factory templating method of tasks 
	/// </summary>
	/// <typeparam name="TArgs">Task arguments</typeparam>
	/// <typeparam name="TReport">Task report</typeparam>
	internal abstract class FullTask<TArgs, TReport> : ITask<TArgs, TReport>
			where TArgs : TaskArguments
			where TReport : TaskReport, new()

	{
		/// <summary>
		/// Perform a task
		/// </summary>
		/// <param name="arguments">Task arguments</param>
		/// <param name="report">Task report</param>
		/// <param name="statusRegistrator">Resolved service</param>
		/// <param name="ct">A cancellation token</param>

		protected abstract void TaskAction(TArgs arguments, ref TReport report, Status.IStatusRegistrator statusRegistrator, System.Threading.CancellationToken ct);

		/// <summary>
		/// Execution method
		/// </summary>
		
		public void Execute(TArgs arguments, Status.IStatusRegistrator statusRegistrator, Action<TaskResult, TReport> onCompleted, System.Threading.CancellationToken ct)
		{
			// A cancellation is reported as TaskResult.Cancelled but still records "Executed" as
			// succeeded; any other exception gives Failed. onCompleted receives the report as
			// TaskAction left it, even after a failure.
			TaskResult result;
			TReport report = new TReport();
			var taskResultProvider = new StatusRegistratorTaskResultProvider(statusRegistrator);
			try
			{
				// A token cancelled before the start skips TaskAction.
				ct.ThrowIfCancellationRequested();
				TaskAction(arguments, ref report, taskResultProvider, ct);
				// The result comes from the wrapping provider handed to TaskAction, not from the
				// registrator itself.
				result = taskResultProvider.TaskResult;
				statusRegistrator.AddCommonSucceeded("Executed");
			}
			catch (OperationCanceledException)
			{
				result = TaskResult.Cancelled;
				statusRegistrator.AddCommonSucceeded("Executed");
			}
			catch (Exception ex)
			{
				result = TaskResult.Failed;
				statusRegistrator.AddCommonFailed("Executed", ex);
			}

			onCompleted(result, report);
		}
	}
}
