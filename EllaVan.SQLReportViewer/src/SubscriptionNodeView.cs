/*
 * Form view for a NodeSubscription scope node. Its getters cast ScopeNode to NodeSubscription and
 * expose the node's subscription, configuration, provider reference and manager, and
 * DeleteSubscription3 forwards deletion to that node. Parameterless callbacks registered through
 * the compare-and-swap add and remove methods run each time the view is shown.
 */
using System;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer.Subscription;

sealed class SubscriptionNodeView : FormView
{
	ChangedHandler loadCompleteHandler = null;

	public void AddChangedHandler(ChangedHandler e)
	{
		ChangedHandler prev;
		ChangedHandler val;
		do
		{
			prev = loadCompleteHandler;
			// Delegate.Combine with a null prev returns e alone, so the first registration needs
			// no special case.
			val = (ChangedHandler)System.Delegate.Combine(prev, e);
		} while (prev != System.Threading.Interlocked.CompareExchange<ChangedHandler>(ref loadCompleteHandler, val, prev));
	}

	public void RemoveChangedHandler(ChangedHandler e)
	{
		ChangedHandler prev;
		ChangedHandler val;
		do
		{
			prev = loadCompleteHandler;
			// Removing the last handler leaves the field null, which OnShow treats as nothing to
			// call; removing a handler that was never added leaves the field unchanged.
			val = (ChangedHandler)System.Delegate.Remove(prev, e);
		} while (prev != System.Threading.Interlocked.CompareExchange<ChangedHandler>(ref loadCompleteHandler, val, prev));
	}

	public EllaVan.SQLReportViewer.Subscription.Subscription GetSubscription()
	{
		return ((NodeSubscription)ScopeNode).Subscription;
	}

	public ChangeReporterConfiguration GetConfiguration()
	{
		return ((NodeSubscription)ScopeNode).Configuration;
	}

	public ProviderReference GetProviderReference()
	{
		return ((NodeSubscription)ScopeNode).ProviderReference;
	}

	public SubscriptionManager GetManager()
	{
		return ((NodeSubscription)ScopeNode).Manager;
	}

	public void DeleteSubscription3()
	{
		((NodeSubscription)ScopeNode).DeleteSubscription();
	}

	protected override void OnShow()
	{
		if (loadCompleteHandler != null)
			loadCompleteHandler();
	}

	/// <summary>
	/// Unlike EventHandler in the report view, this delegate passes no sender or arguments to its
	/// callbacks.
	/// </summary>
	public delegate void ChangedHandler();
}
