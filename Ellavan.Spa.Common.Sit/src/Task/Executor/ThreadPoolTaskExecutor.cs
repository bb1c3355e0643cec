/*
 * Runs actions on thread pool threads, with at most one run at a time per context, and lets
 * callers cancel, query and dispose them. BeginExecute records an ExecutionBag under the lock and
 * queues a worker. A second request for a busy context only marks the bag changed, and when the
 * current run ends the stored action runs again instead of the entry being released. The worker
 * reads its bag under the lock and runs the action outside it. It then reports cancellation or
 * failure through the events or the log, and retakes the lock to restart or release the entry.
 */
namespace Ellavan.Spa.Common.Sit.Task.Executor
{
	#region	Using	
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	
	using global::Common.Logging;
	
	#endregion
	#region	Class	
	
	internal class ThreadPoolTaskExecutor<TContext> : ITaskExecutor<TContext>, IDisposable
	{
		#region	Nested types		
		#region	Private nested types		
		/// <summary>
		/// Holds a context's action, the cancellation source shared by all of its runs, and whether
		/// another BeginExecute arrived during the current run; the changed flag is touched only
		/// under the executor's lock.
		/// </summary>
		private sealed class ExecutionBag
		{
			#region	Private fields			
			private readonly Action<CancellationToken> _action;
			private readonly CancellationTokenSource _cancellationSource;
			private bool _isChanged;
			#endregion
			#region	Lifecycle			
			
			public ExecutionBag(Action<CancellationToken> action)
			{
				_action = action;
				SetChanged(false);
				_cancellationSource = new CancellationTokenSource();
			}
			
			#endregion
			#region	Public methods		
			public Action<CancellationToken> GetAction()
			{
				return _action;
			}
			
			public CancellationTokenSource GetCancellationSource()
			{
				return _cancellationSource;
			}
			
			public bool IsChanged()
			{
				return _isChanged;
			}
			
			public void SetChanged(bool value)
			{
				_isChanged = value;
			}
			
			#endregion
		}
		
		#endregion
		#endregion
		#region	Events	
		public event TaskFailedEventHandler<TContext> OnTaskFailed;
		
		public event TaskCancelledEventHandler<TContext> OnTaskCancelled;
		
		#endregion
		#region	Fields	
		#region	Private static fields	
		private static readonly ILog _log = LogManager.GetCurrentClassLogger();
		#endregion
		#region	Private fields	
		private readonly object _syncLocker;
		/// <summary>
		/// Holds one entry per context from BeginExecute until its last run ends; the presence of a
		/// key is what IsExecuting reports.
		/// </summary>
		private readonly Dictionary<TContext, ExecutionBag> _executeTasks;
		private bool _disposed;
		#endregion
		#endregion
		#region	Lifecycle	
		public ThreadPoolTaskExecutor()
		{
			_syncLocker = new object();
			_executeTasks = new Dictionary<TContext, ExecutionBag>();
		}
		#endregion
		#region	Methods	
		#region	Public methods	
		public bool TryCancel(TContext context)
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				ThrowIfDisposed();
				return TryCancelInnerWithoutLock(context);
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		public bool IsExecuting(TContext context)
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				ThrowIfDisposed();
				return IsExecutingInnerWithoutLock(context);
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		public Dictionary<TContext, bool> CancellAll()
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				ThrowIfDisposed();
				return CancellAllInnerWithoutLock();
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		public bool IsAnyTaskExist()
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				// Unlike the other public members, this does not check _disposed, so it still
				// answers after Dispose.
				return _executeTasks.Any();
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		public BeginExecutionStatus BeginExecute(Action<CancellationToken> action, TContext context)
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				ThrowIfDisposed();
				Throw.IfNull(action, "action");
				return BeginExecuteInnerWithoutLock(action, context);
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		
		public void Dispose()
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				#region	Preconditions
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				if (_disposed)
				{
					return;
				}
				
				#endregion
				try
				{
					#region	Body
					DisposeInnerWithoutLock();
					return;
					
					#endregion
				}
				finally
				{
					#region	Postconditions
					// Set in a finally block so the executor counts as disposed even if cancelling
					// throws; a second Dispose then returns early.
					_disposed = true;
					
					#endregion
				}
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		#endregion
		#region	Private methods	
		#region	Run root method	
		private bool TryCancelInnerWithoutLock(TContext context)
		{
			if (!_executeTasks.ContainsKey(context))
			{
				return false;
			}
			
			// Only signals the token: the entry stays until the worker ends, so IsExecuting keeps
			// returning true until then.
			_executeTasks[context].GetCancellationSource()
					.Cancel();
			return true;
		}
		private bool IsExecutingInnerWithoutLock(TContext context)
		{
			return _executeTasks.ContainsKey(context);
		}
		private Dictionary<TContext, bool> CancellAllInnerWithoutLock()
		{
			List<Exception> executionExceptions;
			Dictionary<TContext, bool> result = new Dictionary<TContext, bool>();
			executionExceptions = new List<Exception>();
			foreach (TContext context in _executeTasks.Keys)
			{
				try
				{
					// Every key present maps to true. An exception from one Cancel, such as an
					// AggregateException from a token callback, is collected so the remaining
					// contexts are still cancelled. All such exceptions are thrown together after
					// the loop, and no result is returned in that case.
					result.Add(context, TryCancelInnerWithoutLock(context));
				}
				catch (Exception exception)
				{
					executionExceptions.Add(exception);
				}
			}
			if (executionExceptions.Count > 0)
			{
				throw new AggregateException(executionExceptions);
			}
			return result;
		}
		private BeginExecutionStatus BeginExecuteInnerWithoutLock(Action<CancellationToken> action, TContext context)
		{
			if (_executeTasks.ContainsKey(context))
			{
				// Example: BeginExecute(a, c) followed by BeginExecute(b, c) while a runs returns
				// Queued. When a finishes, a runs again, because b is never stored.
				_executeTasks[context].SetChanged(true);
				return BeginExecutionStatus.Queued;
			}
			_executeTasks[context] = new ExecutionBag(action);
			RunExecuteActionAsynchronous(context);
			return BeginExecutionStatus.Started;
		}
		#endregion
		#region	Technical methods		
		private void RunExecuteActionAsynchronous(TContext context)
		{
			ThreadPool.QueueUserWorkItem((state) =>
					{
						ExecuteActionAsynchronous(context);
					});
		}
		private void ExecuteActionAsynchronous(TContext context)
		{
			try
			{
				ExecutionBag bag;
				lock (_syncLocker)
				{
					// The bag is read under the lock because other threads add and remove entries;
					// the action itself then runs without the lock.
					bag = _executeTasks[context];
				}
				CancellationToken cancellationToken = bag.GetCancellationSource()
						.Token;
				// A context cancelled before the worker reaches this line goes straight to the
				// cancelled path without calling the action.
				cancellationToken.ThrowIfCancellationRequested();
				bag.GetAction()(cancellationToken);
			}
			catch (OperationCanceledException)
			{
				// Any OperationCanceledException from the action counts as cancellation, whichever
				// token raised it.
				InvokeOnTaskCancelledEvent(context);
			}
			catch (Exception exp)
			{
				RaiseOnTaskFailed(context, exp);
			}
			finally
			{
				// Runs after success, cancellation and failure alike, so every run ends by
				// restarting or releasing its entry.
				EndExecuteActionAsynchronous(context);
			}
		}
		private void EndExecuteActionAsynchronous(TContext context)
		{
			object moreEscapeAttr__syncLocker = _syncLocker;
			bool ResultOfNotMono = false;
			try
			{
				System.Threading.Monitor.Enter(moreEscapeAttr__syncLocker, ref ResultOfNotMono);
				FinishExecutingTaskOrRestartItAndReleaseResources(context);
			}
			finally
			{
				if(ResultOfNotMono)
					System.Threading.Monitor.Exit(moreEscapeAttr__syncLocker);
			}
		}
		private void FinishExecutingTaskOrRestartItAndReleaseResources(TContext context)
		{
			// A request that arrived during this run triggers one more run on the same bag and
			// cancellation source. A source that was already cancelled stays cancelled, so that
			// run ends at once as cancelled.
			if (_executeTasks[context].IsChanged())
			{
				_executeTasks[context].SetChanged(false);
				RunExecuteActionAsynchronous(context);
				return;
			}
			// The source is disposed and the entry removed under one lock, so TryCancel never
			// reaches a disposed source.
			_executeTasks[context].GetCancellationSource()
					.Dispose();
			_executeTasks.Remove(context);
		}
		private void RaiseOnTaskFailed(TContext context, Exception ex)
		{
			if (OnTaskFailed != null)
			{
				// A subscriber replaces the log entry; the error is logged only when nothing
				// handles the event.
				OnTaskFailed(this, new TaskFailedEventArgs<TContext>(context, ex));
				return;
			}
			_log.ErrorFormat("Execution task [{0}]{1}failed:{1}{2}", context, Environment.NewLine, ex);
		}
		private void InvokeOnTaskCancelledEvent(TContext context)
		{
			if (OnTaskCancelled != null)
			{
				OnTaskCancelled(this, new TaskCancelledEventArgs<TContext>(context));
				return;
			}
			_log.InfoFormat("Execution task [{0}] has been cancelled.", context);
		}
		private void DisposeInnerWithoutLock()
		{
			// Signals cancellation without waiting: workers still running finish later and remove
			// their own entries.
			CancellAllInnerWithoutLock();
		}
		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(null);
			}
		}
		#endregion
		#endregion
		#endregion
	}
	
	#endregion
}
