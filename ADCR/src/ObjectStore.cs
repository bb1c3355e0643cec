// Written from its callers (DataStoreFactory, StartupForm<T>): the dispatching store behind
// IEventSource<T>, its processing step, the dialog settings that host the wizard and the tracing
// scope; not in the tree. Each item handed to Invoke runs as one step on a work thread; a finished
// step is reported to the handlers, the results of the finished work to the watchers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

/// <summary>One dispatched action on one item, run for its store.</summary>
public class ProcessingStep<TStore, T>
{
	private readonly TStore store;
	private readonly Action<T> action;
	private readonly T item;

	public ProcessingStep(TStore store, Action<T> action, T item)
	{
		this.store = store;
		this.action = action;
		this.item = item;
	}

	public TStore GetStore()
	{
		return store;
	}

	public T GetItem()
	{
		return item;
	}

	public void Run()
	{
		action(item);
	}
}

public class ObjectStore<T> : IEventSource<T>
{
	private readonly List<StepChangeHandler<T>> handlers = new List<StepChangeHandler<T>>();
	private readonly List<StepChangeHandler<T>> watchers = new List<StepChangeHandler<T>>();
	private readonly List<T> results = new List<T>();
	private readonly SynchronizationContext syncContext = SynchronizationContext.Current;
	private Thread workThread;
	private Exception error;

	public void Invoke(Action<T> action, T argument)
	{
		OnDispatch(action, argument);
	}

	public void AddHandler(StepChangeHandler<T> handler)
	{
		handlers.Add(handler);
	}

	public void RemoveHandler(StepChangeHandler<T> handler)
	{
		handlers.Remove(handler);
	}

	public void AddWatcher(StepChangeHandler<T> handler)
	{
		watchers.Add(handler);
	}

	public void RemoveWatcher(StepChangeHandler<T> handler)
	{
		watchers.Remove(handler);
	}

	/// <summary>Starts the item's step on a work thread.</summary>
	protected virtual void OnDispatch(Action<T> action, T item)
	{
		ProcessingStep<ObjectStore<T>, T> step = new ProcessingStep<ObjectStore<T>, T>(this, action, item);
		error = null;
		try
		{
			workThread = new Thread(() => RunStep(step)) { IsBackground = true };
			workThread.Start();
		}
		catch (Exception ex)
		{
			Trace.TraceError(ex.ToString());
			workThread = null;
			OnThreadNotStarted();
		}
	}

	private void RunStep(ProcessingStep<ObjectStore<T>, T> step)
	{
		try
		{
			step.Run();
		}
		catch (Exception ex)
		{
			OnStepFailed(step, ex);
			return;
		}
		OnStepCompleted(step);
	}

	protected virtual void OnThreadNotStarted()
	{
	}

	protected virtual void OnStepCompleted(ProcessingStep<ObjectStore<T>, T> step)
	{
		lock (results)
		{
			results.Add(step.GetItem());
		}
		Notify(handlers);
	}

	protected virtual void OnStepFailed(ProcessingStep<ObjectStore<T>, T> step, Exception ex)
	{
		AbortWorkThread(ex);
	}

	protected bool IsInThread()
	{
		Thread thread = workThread;
		return thread != null && thread.IsAlive;
	}

	protected void AbortWorkThread(Exception ex)
	{
		error = ex;
	}

	protected bool WorkDone()
	{
		Thread thread = workThread;
		return thread != null && !thread.IsAlive && error == null;
	}

	protected void PostToSyncContext(ProcessingStep<ObjectStore<T>, T> step, SendOrPostCallback method)
	{
		(syncContext ?? new SynchronizationContext()).Post(method, step);
	}

	protected IList<T> GetResults()
	{
		lock (results)
		{
			return results.ToArray();
		}
	}

	protected virtual void ProcessResults(IList<T> items)
	{
		Notify(watchers);
	}

	private void Notify(List<StepChangeHandler<T>> targets)
	{
		foreach (StepChangeHandler<T> handler in targets.ToArray())
		{
			handler(this, new StepChangeEventArgs<T>());
		}
	}
}

/// <summary>The wizard host's caption, subtitle and owner window.</summary>
public class DialogSettings : IWizardHost
{
	private string caption;
	private string subtitle;
	private IWin32Window owner;

	public string GetCaption()
	{
		return caption;
	}

	public void SetCaption(string caption)
	{
		this.caption = caption;
	}

	public string GetSubtitle()
	{
		return subtitle;
	}

	public void SetSubtitle(string subtitle)
	{
		this.subtitle = subtitle;
	}

	public IWin32Window GetOwner()
	{
		return owner;
	}

	public void SetOwner(IWin32Window owner)
	{
		this.owner = owner;
	}

	public void Refresh()
	{
		Control control = owner as Control;
		if (control != null)
		{
			control.Refresh();
		}
	}

	public void Validate()
	{
		ContainerControl control = owner as ContainerControl;
		if (control != null)
		{
			control.Validate();
		}
	}

	public bool CanFinish()
	{
		return owner != null;
	}
}

/// <summary>Traces the start and the end of the block it wraps.</summary>
public sealed class TracingScope : IDisposable
{
	public TracingScope()
	{
		Trace.TraceInformation("Scope started.");
	}

	public void Dispose()
	{
		Trace.TraceInformation("Scope finished.");
	}
}
