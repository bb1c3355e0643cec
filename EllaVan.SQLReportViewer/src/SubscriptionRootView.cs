/*
 * Form view for the NodeRootSubscription scope node. It refreshes that node and calls its
 * listeners after each refresh and each time it is shown. On initialize it subscribes to the
 * static BaseScopeNode.Notify event and reacts to two cases: a Delete sent by a NodeSubscription
 * removes the subscription carried in the Tag and then refreshes, and a Refresh sent by a
 * ReportNode only refreshes. The getters and delete methods cast ScopeNode to
 * NodeRootSubscription.
 */
using System;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using EllaVan.SnapInLib.Forms;
using EllaVan.SQLReportViewer.Subscription;

internal sealed class SubscriptionRootView : BaseFormView
{
	EventHandler loadCompleteHandler = null;

	public void AddRefreshed(EventHandler e)
	{
		EventHandler prev;
		EventHandler val;
		do
		{
			prev = loadCompleteHandler;
			val = (EventHandler)System.Delegate.Combine(prev, e);
		} while (prev != System.Threading.Interlocked.CompareExchange<EventHandler>(ref loadCompleteHandler, val, prev));
	}

	public void RemoveRefreshed(EventHandler e)
	{
		EventHandler prev;
		EventHandler val;
		do
		{
			prev = loadCompleteHandler;
			val = (EventHandler)System.Delegate.Remove(prev, e);
		} while (prev != System.Threading.Interlocked.CompareExchange<EventHandler>(ref loadCompleteHandler, val, prev));
	}

	protected override void OnInitialize(AsyncStatus status)
	{
		// Notify is static, so this handler receives notifications from every BaseScopeNode, not
		// only from this view's node.
		BaseScopeNode.Notify += ProcessNotify;
		base.OnInitialize(status);
	}

	public ChangeReporterConfiguration GetConfiguration()
	{
		return ((NodeRootSubscription)ScopeNode).Configuration;
	}

	public ProviderReference GetProviderReference()
	{
		return ((NodeRootSubscription)ScopeNode).ProviderReference;
	}

	public SubscriptionManager GetManager()
	{
		return ((NodeRootSubscription)ScopeNode).Manager;
	}

	public void RefreshAndNotify()
	{
		((NodeRootSubscription)ScopeNode).Refresh();
		// Listeners run after Refresh returns.
		if (loadCompleteHandler != null)
			loadCompleteHandler(this, EventArgs.Empty);
	}

	public void NotifyNodes2(NotifyEventArgs args)
	{
		((NodeRootSubscription)ScopeNode).NotifyNodes(this, args);
	}

	void ProcessNotify(object sender, NotifyEventArgs e)
	{
		object tag = sender;
		// If the Tag is not a Subscription, e.Tag as Subscription yields null, and that null is
		// passed on to DeleteSubscription.
		if (tag is NodeSubscription && (e.Action == ActionType.Delete))
		{
			((NodeRootSubscription)ScopeNode).DeleteSubscription(e.Tag as EllaVan.SQLReportViewer.Subscription.Subscription);
			RefreshAndNotify();
		}
		else if (sender is ReportNode && e.Action == ActionType.Refresh)
		{
			RefreshAndNotify();
		}
	}

	public void DeleteSubscription2(EllaVan.SQLReportViewer.Subscription.Subscription subscription)
	{
		((NodeRootSubscription)ScopeNode).DeleteSubscription(subscription);
	}

	protected override void OnShow()
	{
		if (loadCompleteHandler != null)
			loadCompleteHandler(this, EventArgs.Empty);
	}
}
