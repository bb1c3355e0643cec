/*
 * Console form view that reads its client proxy from the scope node's Tag during OnInitialize.
 * Each time it is shown, it has its ESCRUserControl reload the configuration. ClientProxy is null
 * until OnInitialize has run.
 */
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
namespace EllaVan.ExchangeChangeReporterProvider
{
	public class ProviderFormView : FormView
	{
		private IChangeReporterProviderClientProxy clientProxy;

		public IChangeReporterProviderClientProxy ClientProxy
		{
			get
			{
				return this.clientProxy;
			}
		}

		protected override void OnInitialize(AsyncStatus status)
		{
			base.OnInitialize(status);
			this.LoadClientProxy();
		}

		private void LoadClientProxy()
		{
			// The cast throws if Tag does not hold a client proxy.
			this.clientProxy = (IChangeReporterProviderClientProxy)base.ScopeNode.Tag;
		}

		protected override void OnShow()
		{
			((ESCRUserControl)base.Control).LoadConfig();
		}
	}
}
