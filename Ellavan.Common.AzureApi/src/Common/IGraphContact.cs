// Written from its callers: the contact kind of directory object (Contact here, MsGraphContact in
// Ellavan.Common.MicrosoftGraph; GraphObjectsApiBase and 102 pick the objects API by it).
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphContact : IGraphObject
    {
    }
}
