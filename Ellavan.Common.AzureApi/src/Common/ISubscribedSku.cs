// Written from its callers (049 GraphObjectTypesHelper, 102 SkuProcessor): a subscribed SKU of the tenant (MsGraphSubscribedSku).
namespace Ellavan.Common.AzureApi.Common
{
    public interface ISubscribedSku : IGraphObject
    {
    }
}
