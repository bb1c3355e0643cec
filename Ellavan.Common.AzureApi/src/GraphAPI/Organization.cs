// Written from its caller (CloudConnection.GetOrganization, which reads the tenant through Azure AD
// Graph): the collection the organization (TenantDetail) is read from there.
namespace Ellavan.Common.AzureApi.GraphApi
{
    public static class Organization
    {
        public const string GraphUrlEntity = GraphAPIRelativeNames.TenantDetails;
    }
}
