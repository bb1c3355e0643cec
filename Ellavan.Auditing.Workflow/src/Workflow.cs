/*
 * Runs work items one after another in the order they were added, disposing each item that
 * implements IDisposable right after its Process call, whether it succeeded or not. With
 * throwOnError the first failure is traced with its message and rethrown, so later items neither
 * run nor are disposed. Without it, the full exception is traced and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
	public class Workflow : IWorkflow
	{
		private readonly List<IWorkItem> _workItems = new List<IWorkItem>();
		/// <summary>
		/// The initializer is always overwritten by the constructor argument.
		/// </summary>
		private readonly bool _throwOnError = true;
		
		public Workflow(bool throwOnError = true)
		{
			_throwOnError = throwOnError;
		}

		/// <summary>
		/// A workflow of one work item (written from its callers, BinaryBufferedWorkflowBuilder and
		/// 113's ReportingAgent).
		/// </summary>
		public Workflow(IWorkItem workItem, bool throwOnError = true) : this(throwOnError)
		{
			AddWorkItem(workItem);
		}

		#region IWorkflow Members

		public void Run()
		{
			Trace.TraceInformation("Number of work items in the workflow: {0}.", _workItems.Count);
			
			foreach (var workItem in _workItems)
			{
                try
				{
					Trace.TraceInformation("An iteration of the workflow is beginning. Work item name: {0}.", workItem.Name ?? string.Empty);
                    
					workItem.Process();
				}
				catch (Exception ex)
				{
					Trace.TraceWarning("An error occurred while {0} is executed. Message: {1}.", workItem.Name ?? string.Empty, _throwOnError ? ex.Message : ex.ToString());
					if (_throwOnError)
						throw;
				}
				finally
				{
					(workItem as IDisposable)?.Dispose();
				}
			}

            Trace.TraceInformation("The workflow is finished.");
		}

		public void AddWorkItem(IWorkItem workItem)
		{
			_workItems.Add(workItem);
		}

		#endregion
	}
}
