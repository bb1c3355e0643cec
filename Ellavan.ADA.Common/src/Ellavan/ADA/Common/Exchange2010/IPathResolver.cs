/*
 * Returns true and sets newPath when a path resolves for the event.
 */
namespace Ellavan.ADA.Common.Exchange2010
{
    public interface IPathResolver
    {
        bool TryResolvePath(AALResult._Event aalResultEvent, out string newPath);
    }
}
