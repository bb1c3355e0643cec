/*
 * Wraps a connection factory so that domain-level directory contexts are pinned to a specific
 * domain controller. Both convenience overloads funnel into the AuthenticationInfo overload, which
 * does the redirection. Every other context type goes straight to the wrapped factory.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using IADConnectionFactory = Ellavan.Common.ActiveDirectory.AdConnectionFactory.IActiveDirectoryConnectionFactory;

namespace Ellavan.ADA.Common
{
    public class NoLocatorAdConnectionFactoryProxy : IADConnectionFactory
    {
        private readonly IADConnectionFactory _connectionFactory;

        public NoLocatorAdConnectionFactoryProxy(IADConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Uses the default authentication info.
        /// </summary>
        public DirectoryContext GetDirectoryContext(DirectoryContextType directoryContextType, string name)
        {
            return GetDirectoryContext(directoryContextType, name, AuthenticationInfo.Default);
        }

        public DirectoryContext GetDirectoryContext(DirectoryContextType directoryContextType, string name, string userName, SecureString userPassword)
        {
            return GetDirectoryContext(directoryContextType, name, new AuthenticationInfo(userName, userPassword));
        }

        public DirectoryContext GetDirectoryContext(DirectoryContextType directoryContextType, string name, AuthenticationInfo authenticationInfo)
        {
            // A domain name is replaced by the first controller found, and the method calls itself
            // with DirectoryServer. That second call reaches the wrapped factory, so the recursion
            // ends after one step.
            if (directoryContextType == DirectoryContextType.Domain)
            {
                // The provider discovers the controllers and saves the list per domain; the saved
                // list is used when discovery fails.
                var domainControllersProvider = new DomainControllersProviderCached();
                var controllers = domainControllersProvider.GetDomainControllers(name, authenticationInfo);
                
                // With no controller from discovery or from the saved list no context can be
                // built, so the call throws instead of delegating.
                if (controllers.Count == 0)
                    throw new Exception(Constants.TO_DO_REMOVE_NO_VISION_EXCEPTION);
                    
                return GetDirectoryContext(
                    DirectoryContextType.DirectoryServer,
                    controllers.First(),
                    authenticationInfo);
            }
            return _connectionFactory.GetDirectoryContext(directoryContextType, name, authenticationInfo);
        }
    }
}
