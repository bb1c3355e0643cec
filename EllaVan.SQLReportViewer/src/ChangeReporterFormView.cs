/*
 * An MMC form view that lets other code subscribe to its shutdown and hide notifications, and that
 * reads settings and provider data from its scope node. Subscribers are held in two multicast
 * delegate fields. Those fields are updated by lock-free compare-and-swap loops, so concurrent add
 * or remove calls do not lose each other's changes. GetSettings, RefreshView and
 * GetProviderReference cast ScopeNode, so they expect its Tag to hold a
 * ChangeReporterConfiguration and the node itself to implement IReportFolderNode.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using System.Collections.Generic;

internal sealed class ChangeReporterFormView : FormView
{
    public delegate void ShutdownHandler();

    public delegate void HideHandler();

    /// <summary>
    /// Invocation list of shutdown subscribers; it is null when none are registered or all have
    /// been removed.
    /// </summary>
    private ShutdownHandler ShutdownEvent;

    private HideHandler HideEvent;

    /// <summary>
    /// CompareExchange returns the value it found in the field. The loop repeats until that value
    /// equals the list the new delegate was built from, so a handler added by another thread in
    /// between is never overwritten.
    /// </summary>
    public void AddShutdownHandler(ShutdownHandler dlg)
    {
        ShutdownHandler oldEvent;
        ShutdownHandler savedEvent = this.ShutdownEvent;
        do
        {
            oldEvent = savedEvent;
            ShutdownHandler newEvent = (ShutdownHandler)Delegate.Combine(oldEvent, dlg);
            savedEvent = System.Threading.Interlocked.CompareExchange<ShutdownHandler>(ref this.ShutdownEvent, newEvent, oldEvent);
        } while (savedEvent != oldEvent);
    }

    /// <summary>
    /// Delegate.Remove drops the last matching occurrence of dlg, and removing a handler that was
    /// never added leaves the list unchanged.
    /// </summary>
    public void RemoveShutdownHandler(ShutdownHandler dlg)
    {
        ShutdownHandler oldEvent;
        ShutdownHandler savedEvent = this.ShutdownEvent;
        do
        {
            oldEvent = savedEvent;
            ShutdownHandler newEvent = (ShutdownHandler)Delegate.Remove(oldEvent, dlg);
            savedEvent = System.Threading.Interlocked.CompareExchange<ShutdownHandler>(ref this.ShutdownEvent, newEvent, oldEvent);
        } while (savedEvent != oldEvent);
    }

    public void AddHideHandler(HideHandler dlg)
    {
        HideHandler oldEvent;
        HideHandler savedEvent = this.HideEvent;
        do
        {
            oldEvent = savedEvent;
            HideHandler newEvent = (HideHandler)Delegate.Combine(oldEvent, dlg);
            savedEvent = System.Threading.Interlocked.CompareExchange<HideHandler>(ref this.HideEvent, newEvent, oldEvent);
        } while (savedEvent != oldEvent);
    }

    public void RemoveHideHandler(HideHandler dlg)
    {
        HideHandler oldEvent;
        HideHandler savedEvent = this.HideEvent;
        do
        {
            oldEvent = savedEvent;
            HideHandler newEvent = (HideHandler)Delegate.Remove(oldEvent, dlg);
            savedEvent = System.Threading.Interlocked.CompareExchange<HideHandler>(ref this.HideEvent, newEvent, oldEvent);
        } while (savedEvent != oldEvent);
    }

    protected override void OnInitialize(AsyncStatus status)
    {
        base.OnInitialize(status);
    }

    public ChangeReporterConfiguration GetSettings()
    {
        return (ChangeReporterConfiguration)this.ScopeNode.Tag;  
    }

    public void RefreshView()
    {
       ((IReportFolderNode)this.ScopeNode).SetDefaultViewDescription();

       this.SelectScopeNode(this.ScopeNode);
    }

    public ProviderReference GetProviderReference()
    {
        return ((IReportFolderNode)this.ScopeNode).ProviderReference;
    }

    protected override void OnShutdown(SyncStatus status)
    {
        // The null check skips the call when no handler was ever added or all of them were
        // removed.
        if (this.ShutdownEvent != null)
            // Notify any listeners that something happened.
            this.ShutdownEvent();
    }

    protected override void OnHide() 
    {
        if (this.HideEvent != null)
            this.HideEvent();
    }
}
