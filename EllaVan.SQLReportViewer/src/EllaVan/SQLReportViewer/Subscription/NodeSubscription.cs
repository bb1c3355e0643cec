// A type of namespace EllaVan.SQLReportViewer.Subscription that the part declares but lost, written from
// its callers (NodeRootSubscription makes one per stored subscription; SubscriptionNodeView and
// SubscriptionRootView read it): the console node of one subscription.
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SnapInLib;
using Microsoft.ManagementConsole;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class NodeSubscription : BaseScopeNode
    {
        public NodeSubscription(Subscription subscription, SubscriptionManager manager, ProviderReference providerReference, ChangeReporterConfiguration configuration)
            : base(true)
        {
            Subscription = subscription;
            Manager = manager;
            ProviderReference = providerReference;
            Configuration = configuration;
            DisplayName = subscription.Name;
            Tag = this;
        }

        public Subscription Subscription { get; private set; }

        public SubscriptionManager Manager { get; private set; }

        public ProviderReference ProviderReference { get; private set; }

        public ChangeReporterConfiguration Configuration { get; private set; }

        /// <summary>Asks the subscription root to delete this node's subscription (it removes, saves and rebuilds its children).</summary>
        public void DeleteSubscription()
        {
            NotifyNodes(this, new NotifyEventArgs { Action = ActionType.Deleted, Tag = Subscription });
        }
    }
}
