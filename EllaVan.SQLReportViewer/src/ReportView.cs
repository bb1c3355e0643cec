/*
 * Form view for a ReportNode: the getters cast ScopeNode to ReportNode and read the report, the
 * provider and the manager from it, so the view works only on such a node. Handlers added through
 * AddChangedHandler run on each OnShow. NotifyChanged and RequestRefresh send Update and Refresh
 * notifications through the node.
 */
using System;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using EllaVan.SQLReportViewer;

/// <summary>
/// Sets the form view for ScopeNode 
/// </summary>
internal sealed class ReportView : FormView
{
	EventHandler loadCompleteHandler = null;

	public void AddChangedHandler(EventHandler e)
	{
		EventHandler prev;
		EventHandler val;
		do
		{
			// Compare-and-swap loop: if another thread replaced the delegate between the read and
			// the swap, the loop retries, so no concurrent add is lost.
			prev = loadCompleteHandler;
			val = (EventHandler)System.Delegate.Combine(prev, e);
		} while (prev != System.Threading.Interlocked.CompareExchange<EventHandler>(ref loadCompleteHandler, val, prev));
	}

	public void RemoveChangedHandler(EventHandler e)
	{
		EventHandler prev;
		EventHandler val;
		do
		{
			prev = loadCompleteHandler;
			val = (EventHandler)System.Delegate.Remove(prev, e);
		} while (prev != System.Threading.Interlocked.CompareExchange<EventHandler>(ref loadCompleteHandler, val, prev));
	}

	public Report GetReport()
	{
		return ((ReportNode)ScopeNode).GetReport();
	}

	public ProviderReference GetProviderReference()
	{
		return ((ReportNode)ScopeNode).ProviderReference;
	}

	public ReportsManager GetReportsManager()
	{
		return ((ReportNode)ScopeNode).ReportsManager;
	}

	protected override void OnShow()
	{
		// With no handler registered, showing the view does nothing.
		if (loadCompleteHandler != null)
			loadCompleteHandler(this, EventArgs.Empty);
	}

	public void NotifyChanged()
	{
		NotifyEventArgs args = new NotifyEventArgs();
		args.Action = ActionType.Update;
		// The Tag carries the provider reference along with the Update action.
		args.Tag = GetProviderReference();
		((ReportNode)ScopeNode).RelayNotification(this, args);
	}

	public void RequestRefresh()
	{
		((ReportNode)ScopeNode).NotifyRefresh();
	}
}
