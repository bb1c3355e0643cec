/*
 * MMC form view for the provider. On initialize it takes the client proxy from its scope node's
 * Tag; on each show it has the hosted GPCRUserControl reload its configuration.
 */
using System.Windows.Forms;
using Microsoft.ManagementConsole;

using EllaVan.SnapInLib;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.GPChangeReporterProvider
{
    public class ProviderFormView : FormView
    {
        private IChangeReporterProviderClientProxy clientProxy;

        #region protected methods
        
        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            InitClientProxy();
        }
        #endregion
        #region private methods
        private void InitClientProxy()
        {
            // The scope node's Tag must implement the proxy interface, or this cast throws.
            this.clientProxy = (IChangeReporterProviderClientProxy)ScopeNode.Tag;
        }

        #endregion
        /// <summary>
        /// The hosted control must be a GPCRUserControl; the cast throws otherwise.
        /// </summary>
        protected override void OnShow()
        {
            ((GPCRUserControl)this.Control).LoadConfig();

        }
        #region properties
        public IChangeReporterProviderClientProxy ClientProxy
        {
            get { return this.clientProxy; }
        }
        #endregion
    }

}
