/*
 * Runs ObjectStore work items alongside a wizard dialog. Each dispatched item goes to the base
 * class first; StartScanning then waits briefly, refreshes the wizard host if IsInThread still
 * reports true, and processes the results once WorkDone. The host is a DialogSettings instance
 * created on first use and given its caption, subtitle and owner in the constructor. A failed step
 * posts a callback to the synchronization context that traces the error, aborts the work thread
 * and validates the wizard when it can finish.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;


internal sealed class StartupForm<T> : ObjectStore<T>
{
	private IWizardHost wizardHost = null;

	#region Construction

	public StartupForm(string title, string subtitle, IWin32Window owner)
	{
		GetWizardHost().SetCaption(title);
		GetWizardHost().SetSubtitle(subtitle);
		GetWizardHost().SetOwner(owner);
	}

	#endregion

	#region Methods

	protected override void OnDispatch(Action<T> action, T item)
	{
		Trace.TraceInformation("Dispatching work item.");
		base.OnDispatch(action, item);
		StartScanning();
	}

	/// <summary>
	/// Polls at most 10 times with a 200 ms sleep, about 2 seconds in all, pumping messages with
	/// Application.DoEvents between polls. It stops early once IsInThread returns false.
	/// </summary>
	private void WaitForDialogToBeInitialized()
	{
		int sleepTimeMilliseconds = 200;
		int stepsBySleepTimeInDialogWaiting = 2;
		int i = 0;
		while (i < 5 * stepsBySleepTimeInDialogWaiting)
		{
			if (!IsInThread())
			{
				Trace.TraceInformation("Waiting form owner till it will be loaded.");
				break;
			}
			else
			{
				Thread.Sleep(sleepTimeMilliseconds);
				Application.DoEvents();
				i++;
			}
		}
	}

	private void StartScanning()
	{
		StartThread();
		if (IsInThread())
		{
			OnThreadRunning();
		}
		OnThreadFinished();
	}

	#endregion

	#region ThreadMethods

	private void StartThread()
	{
		using (new TracingScope())
		{
			Trace.TraceInformation("Waiting for the dialog to be initialized.");
			WaitForDialogToBeInitialized();
		}
	}

	protected override void OnThreadNotStarted()
	{
		FinishWizard();
	}

	protected override void OnStepCompleted(ProcessingStep<ObjectStore<T>, T> step)
	{
		base.OnStepCompleted(step);
	}

	protected override void OnStepFailed(ProcessingStep<ObjectStore<T>, T> step, System.Exception ex)
	{
		SendOrPostCallback method = delegate(object state)
		{
			Trace.TraceInformation(string.Format("ADCRResult Error #2; {0}", ex.Message));
			AbortWorkThread(ex);
			OnThreadNotStarted();
		};
		PostToSyncContext(step, method);
	}

	private void OnThreadRunning()
	{
		Trace.TraceInformation("Refreshing wizard host.");
		RefreshWizardHost();
	}

	private void OnThreadFinished()
	{
		if (WorkDone())
		{
			ProcessResults(GetResults());
		}
		Trace.TraceInformation("Work thread is finished.");
	}

	private void RefreshWizardHost()
	{
		GetWizardHost().Refresh();
	}

	private void FinishWizard()
	{
		Trace.TraceInformation("Work thread is not started.");
		if (GetWizardHost().CanFinish())
		{
			GetWizardHost().Validate();
		}
	}

	/// <summary>
	/// The constructor's first call creates the host, so every later call returns that same
	/// DialogSettings instance.
	/// </summary>
	private IWizardHost GetWizardHost()
	{
		if (wizardHost == null)
		{
			wizardHost = CreateWizardHost();
		}
		return wizardHost;
	}

	private IWizardHost CreateWizardHost()
	{
		IWizardHost host = new DialogSettings();
		return host;
	}

	#endregion

}
