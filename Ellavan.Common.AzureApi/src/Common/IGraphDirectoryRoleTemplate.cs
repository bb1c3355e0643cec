/*
 * Directory role template object with a settable display name and description.
 */
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphDirectoryRoleTemplate : IGraphObject
    {
        string DisplayName { get; set; }
        string Description { get; set; }
    }
}
