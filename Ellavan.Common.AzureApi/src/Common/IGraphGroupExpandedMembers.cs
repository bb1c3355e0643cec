// Written from its callers (049 GraphObjectTypesHelper, 102 snapshot dumpers): a group read with its members expanded (MsGraphGroupExpandedMembers).
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphGroupExpandedMembers : IGraphGroup
    {
    }
}
