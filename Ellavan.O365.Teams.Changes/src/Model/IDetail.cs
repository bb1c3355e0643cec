/*
 * Shared shape for change details: anything carrying a settable display name.
 */
namespace Ellavan.O365.Teams.Changes.Model
{
    public interface IDetail
    {
        string Name { get; set; }
    }
}
