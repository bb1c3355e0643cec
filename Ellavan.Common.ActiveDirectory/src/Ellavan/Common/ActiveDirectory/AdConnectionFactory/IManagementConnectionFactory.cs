/*
 * Declares how WMI ManagementScope objects are created from a path, optionally with
 * ConnectionOptions. It also declares how ManagementObjectSearcher objects are created for an
 * ObjectQuery or a query string, optionally within a scope and with EnumerationOptions.
 */
using System.Management;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    public interface IManagementConnectionFactory
    {
        ManagementScope GetManagementScope(ManagementPath managementPath);

        ManagementScope GetManagementScope(ManagementPath managementPath, ConnectionOptions connectionOptions);

        ManagementScope GetManagementScope(string path);

        ManagementScope GetManagementScope(string path, ConnectionOptions connectionOptions);

        ManagementObjectSearcher GetManagementObjectSearcher();

        /// <summary>
        /// Pairs a scope, such as one from GetManagementScope, with the query to run in it.
        /// </summary>
        ManagementObjectSearcher GetManagementObjectSearcher(ManagementScope scope, ObjectQuery query);

        ManagementObjectSearcher GetManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options);

        ManagementObjectSearcher GetManagementObjectSearcher(ObjectQuery query);

        ManagementObjectSearcher GetManagementObjectSearcher(string queryString);
    }
}
