/*
 * Organization object that returns its details as one string.
 */
namespace Ellavan.Common.AzureApi.Common
{
    public interface IOrganization : IGraphObject
    {
        string GetOrganizationDetails();
    }
}
