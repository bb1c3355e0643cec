/*
 * Declares how DirectoryEntry objects are created for a path and how DirectorySearcher objects are
 * created under such an entry. Callers then get both through a replaceable factory.
 */
using System.DirectoryServices;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    public interface IDirectoryServiceConnectionFactory
    {
        DirectoryEntry GetDirectoryEntry(string path);

        DirectoryEntry GetDirectoryEntry(string path, string userName, string password);

        DirectoryEntry GetDirectoryEntry(string path, AuthenticationInfo authenticationInfo);

        DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot);

        DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot, string filter);

        DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad);

        /// <summary>
        /// The fullest overload takes a search root, a filter, the attributes to load and a
        /// SearchScope, the same inputs that DirectorySearcher's own constructor accepts.
        /// </summary>
        DirectorySearcher GetDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, SearchScope scope);
    }
}
