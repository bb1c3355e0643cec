/*
 * Holds one repository path, null until set.
 */
namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    public class RepositoryConfiguration
    {
        public string Path { get; set; }
    }
}
