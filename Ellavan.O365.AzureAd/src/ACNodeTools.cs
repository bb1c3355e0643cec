// Lost from the tree; written from its caller (AzureAdChangeToNodeConverter, for the origination
// details): a Detail node that names the property and holds its current value, in the form of the
// converter's own object-property nodes (CreatePropertiesNode).
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd
{
    internal static class ACNodeTools
    {
        public static IACNode CreateDetailNode(AzureAdChangeDetail detail)
        {
            IACNode node = ACNodeFactory.CreateNode();
            node.NodeType = AzureAdPsCmdletAuditing.Constants.Detail;
            node.SetAttribute(AzureAdPsCmdletAuditing.Constants.PropertyName, detail.PropertyName ?? detail.PropertyNameInternal ?? string.Empty);
            node.SetAttribute(AzureAdPsCmdletAuditing.Constants.Value,
                string.Join(", ", detail.CurrentValues.Select(v => v.Value ?? string.Empty)));
            return node;
        }
    }
}
