/*
 * Supplies a base data folder and resolves relative paths against it.
 */
namespace Ellavan.Common.DataPathResolver
{
    public interface IDataPathResolver
    {
        string GetBaseDataPath();
        string ResolveDataPath(string pathToResolve);
    }
}
