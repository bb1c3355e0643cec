// Part of the product's EllaVan.ChangeReporterRealTime library, missing from the tree and written from
// its caller (027 ChangeReporterProvider.SnapInNodes): the provider's node in the console that holds one
// node per alerting rule of the managed object.
using EllaVan.ChangeReporterProviderInterfaces;
using Microsoft.ManagementConsole;

namespace EllaVan.ChangeReporterRealTime.SnapInNodes
{
    public class RulesRootNode<TFilter, TTemplate> : ScopeNode where TFilter : new() where TTemplate : new()
    {
        public RulesRootNode(IChangeReporterProviderClientProxy clientProxy, RulesNamesProcessor<TFilter, TTemplate> processor)
        {
            DisplayName = string.Format("{0}", RulesNamesProcessor<TFilter, TTemplate>.RealTime(clientProxy).MultipleAlertName);
            Tag = clientProxy;
            foreach (Rule<TFilter, TTemplate> rule in processor.Load(clientProxy))
                Children.Add(new ScopeNode { DisplayName = rule.Enabled ? rule.Name : rule.Name + " (disabled)", Tag = rule });
        }
    }
}
