/*
 * Folds a list of service records into one workflow result. Duplicates are dropped by a
 * unique-record filter, and the highest status among the kept records decides the outcome. For
 * errors and warnings, the kept records' locations and messages, one per line, form the
 * description.
 */
using System.Collections.Generic;
using System.Text;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.ADA.Common.Logging;

internal static class WorkflowResultBuilder
{
	internal static WorkflowComponentExecutionResult BuildResult(IList<ServiceRecord> records, bool warningsAsErrors)
	{
		WorkflowComponentExecutionResult workflowComponentExecutionResult = new WorkflowComponentExecutionResult
		{
			Status = WorkflowComponentStatus.Success
		};
		Status status;
		StringBuilder stringBuilder = new StringBuilder();
		status = Status.Success;
		int keptCount;
		UniqueServiceRecordFilter uniqueServiceRecordFilter = new UniqueServiceRecordFilter();
		keptCount = 0;
		foreach (ServiceRecord item in records)
		{
			if (uniqueServiceRecordFilter.Filter(item))
			{
				if (status < item.Status)
				{
					status = item.Status;
				}
				string message = item.Message;
				// Trailing spaces and dots are trimmed from the location before it is formatted
				// with the message.
				string text = item.Location.TrimEnd(' ', '.');
				stringBuilder.AppendFormat(ResourceStrings.LookupString(2110820495), text, message);
				// The counter is compared with the unfiltered total, so when duplicates were
				// dropped the last kept line still gets a trailing line break.
				if (++keptCount < records.Count)
				{
					stringBuilder.AppendLine();
				}
			}
		}
		if (status == Status.Error)
		{
			workflowComponentExecutionResult.Status = WorkflowComponentStatus.Fail;
			workflowComponentExecutionResult.Description = stringBuilder.ToString();
		}
		else if (status == Status.Warning)
		{
			// With warningsAsErrors set, a warning run fails instead.
			workflowComponentExecutionResult.Status = ((!warningsAsErrors) ? WorkflowComponentStatus.Warning : WorkflowComponentStatus.Fail);
			workflowComponentExecutionResult.Description = stringBuilder.ToString();
		}
		// 029's Status has no Info apart from Information (Success == Information): a run whose
		// unique records are all of Information is the one the Info status stood for.
		else if (status == Status.Information && records.Count > 0)
		{
			workflowComponentExecutionResult.Status = WorkflowComponentStatus.Warning;
		}
		return workflowComponentExecutionResult;
	}
}
