/*
 * Declares a free-space check for a directory whose name can be read and changed.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface IDiscMonitor
    {
        string DirectoryName { get; set; }
        bool HasEnoughSpace();
    }
}
