/*
 * Hosts an ADCRUserControl as an MMC form view and keeps the provider's stored configuration in
 * step with it. The client proxy is taken from the scope node's Tag at initialization and exposed
 * through ClientProxy. Each show reloads the configuration into the control. On hide, the
 * configuration is saved and other nodes are notified, but only if the control reports an edit.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;

namespace EllaVan.ADChangeReporterProvider
{
    using EllaVan.ChangeReporterProviderInterfaces;
    using EllaVan.ChangeReporterConfigurator;
    using EllaVan.SnapInLib;

    public class ProviderFormView : FormView
    {
        public delegate void ShutdownHandler();
        /// <summary>
        /// Raised at the start of OnShutdown, before the base shutdown runs.
        /// </summary>
        public event ShutdownHandler Shutdown;

        IChangeReporterProviderClientProxy m_ClientProxy;

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize (status);
            this.MyInitialize();
        }

        void MyInitialize()
        {
            // The scope node's Tag must already hold an IChangeReporterProviderClientProxy, or
            // this cast throws.
            m_ClientProxy = (IChangeReporterProviderClientProxy)ScopeNode.Tag;
        }

        protected override void OnShow()
        {
            ((ADCRUserControl)Control).LoadConfig();
            ((ADCRUserControl)Control).SetMode(ADCRUserControl.Mode.Default);
            ((ADCRUserControl)Control).SetMailSenderMode();
        }

        protected override void OnHide()
        {
            // When nothing was edited, saving and notification are skipped, so merely viewing the
            // node leaves the configuration untouched.
            if (((ADCRUserControl)Control).m_bWasChanged)
            {
                ((ADCRUserControl)Control).SaveConfig();
                this.NotifySubscriptionNode();
            }
            base.OnHide ();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            if (Shutdown != null) Shutdown();
            base.OnShutdown (status);

        }

        public void NotifySubscriptionNode()
        {
            NotifyEventArgs nea = new NotifyEventArgs();
            nea.Action = ActionType.UpdateConfiguration;
            // Tag carries the daily report time as its total minutes, for example 2 h 30 min gives
            // 150.
            nea.Tag = ((ADCRUserControl)Control).DailyReportTime.TotalMinutes;
            ((BaseScopeNode)ScopeNode).NotifyNodes(this, nea);
        }

        public IChangeReporterProviderClientProxy ClientProxy
        {
            get
            {
                return m_ClientProxy;
            }
        }
        
    }
}
