// Written from its callers (049 GraphObjectTypesHelper, MsGraphApplication): an application registration (MsGraphApplication).
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphApplication : IGraphObject
    {
    }
}
