/*
 * Settable directory role object with lowercase description, display name and template id.
 */
namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphDirectoryRole : IGraphObject
    {
        string description { get; set; }
        string displayName { get; set; }
        string roleTemplateId { get; set; }
    }
}
