/*
 * Hosts a management console form view that reads a client proxy from its scope node's tag during
 * initialization and exposes it through ClientProxy. Each time the view is shown, it reloads
 * configuration in the hosted control. On hide and shutdown it notifies subscribers before the
 * base handling runs.
 */
namespace EllaVan.PENProvider.Forms
{
    using System;
    using Microsoft.ManagementConsole;
    using EllaVan.ChangeReporterProviderInterfaces;
  /// <summary>
	/// A FormView provides an embedded view of something. It can provide menu, toolbar, and description bar actions, and also access TaskPads.
	/// </summary>
	public class ProviderFormView : FormView
    {
        #region Members
        /// <summary>
        /// Assigned only in InitializeClientConnection, so it stays null until OnInitialize has
        /// run.
        /// </summary>
        private IChangeReporterProviderClientProxy _clientProxy;
        #endregion Members
        #region Public events
        public event EventHandler Hide;
        public event EventHandler Shutdown;
        #endregion Public events
        #region Protected methods
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            // Runs after base initialization, and throws if no scope node is attached.
            InitializeClientConnection();
        }
      
        private void InitializeClientConnection()
        {
            if (ScopeNode != null)
            {
              // The tag must hold this proxy type, or the cast throws InvalidCastException; a null
              // tag leaves the proxy null.
              _clientProxy = (IChangeReporterProviderClientProxy)ScopeNode.Tag;
            }
            else
            {
                throw new NullReferenceException("PEN ScopeNode is null");
            }
        }

        /// <summary>
        /// The hosted control must be a PENControl, or the cast throws.
        /// </summary>
        protected override void OnShow()
        {
            if (Control != null)
            {
                ((PENControl)Control).LoadConfig();
            }
            else
                throw new NullReferenceException("PEN Control is null");

        }

        protected override void OnHide()
        {
            if (this.Hide != null)
            {
                // Subscribers run before the base hide handling.
                this.Hide(this, EventArgs.Empty);
            }
            base.OnHide();
        }

        protected override void OnShutdown(SyncStatus status)
        {
            if (this.Shutdown != null)
            {
                // Subscribers run before the base shutdown handling.
                this.Shutdown(this, EventArgs.Empty);
            }
            base.OnShutdown(status);
        }
        #endregion Protected methods
        #region Public properties
        public IChangeReporterProviderClientProxy ClientProxy
        {
            get { return _clientProxy; }
        }
        #endregion Public properties
    }  
}
