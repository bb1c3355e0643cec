/*
 * Declares how DirectoryContext objects are created for System.DirectoryServices.ActiveDirectory
 * classes, either with the current credentials or with explicit ones.
 */
using System.DirectoryServices.ActiveDirectory;
using System.Security;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    public interface IActiveDirectoryConnectionFactory
    {
        DirectoryContext GetDirectoryContext(DirectoryContextType directoryContextType, string name);

        DirectoryContext GetDirectoryContext(DirectoryContextType directoryContextType, string name, string userName, SecureString userPassword);

        /// <summary>
        /// This overload takes the credentials bundled in an AuthenticationInfo instead of a
        /// separate user name and password.
        /// </summary>
        DirectoryContext GetDirectoryContext(DirectoryContextType directoryContextType, string name, AuthenticationInfo authenticationInfo);
    }
}
