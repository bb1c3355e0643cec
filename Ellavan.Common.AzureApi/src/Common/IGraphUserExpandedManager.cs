// Written from its callers (049 GraphObjectTypesHelper, 102 snapshot dumpers): a user read with its manager expanded (MsGraphUserExpandedManager).
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphUserExpandedManager : IGraphUser
    {
    }
}
