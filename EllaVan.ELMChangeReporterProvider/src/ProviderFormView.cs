// The provider's console view, lost from the tree and written as its sibling providers' (090, 093)
// are: the scope node's Tag holds the client proxy; the page reloads its configuration on every show.
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.ELMChangeReporterProvider
{
    public class ProviderFormView : FormView
    {
        private IChangeReporterProviderClientProxy clientProxy;

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            clientProxy = (IChangeReporterProviderClientProxy)ScopeNode.Tag;
        }

        protected override void OnShow()
        {
            ((ELMUserControl)Control).LoadConfig();
        }

        public IChangeReporterProviderClientProxy ClientProxy
        {
            get { return clientProxy; }
        }
    }
}
