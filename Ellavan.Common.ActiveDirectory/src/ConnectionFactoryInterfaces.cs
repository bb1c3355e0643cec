// The four factory views that DirectoryConnectionFactory hands out (lost from this assembly);
// written from DirectoryConnectionFactory's members and AdConnectionFactory's calls.
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Management;
using System.Net;

internal interface IDirectoryFactory
{
    DirectoryEntry CreateDirectoryEntry(object adsObject);

    DirectoryEntry CreateDirectoryEntry(string path);

    DirectoryEntry CreateDirectoryEntry(string path, string username, string password);

    DirectoryEntry CreateDirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType);

    DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot);

    DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot, string filter);

    DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad);

    DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, System.DirectoryServices.SearchScope scope);
}

internal interface ILdapConnectionFactory
{
    LdapConnection CreateLdapConnection(string server);

    LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier);

    LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential);

    LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential, AuthType authType);
}

internal interface IDirectoryContextFactory
{
    DirectoryContext CreateDirectoryContext(DirectoryContextType contextType, string name);

    DirectoryContext CreateDirectoryContext(DirectoryContextType contextType, string name, string username, string password);
}

internal interface IManagementFactory
{
    ManagementScope CreateManagementScope();

    ManagementScope CreateManagementScope(ManagementPath path);

    ManagementScope CreateManagementScope(ManagementPath path, ConnectionOptions connectionOptions);

    ManagementScope CreateManagementScope(string path);

    ManagementScope CreateManagementScope(string path, ConnectionOptions connectionOptions);

    ManagementObjectSearcher CreateManagementObjectSearcher();

    ManagementObjectSearcher CreateManagementObjectSearcher(ManagementScope scope, ObjectQuery query);

    ManagementObjectSearcher CreateManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options);

    ManagementObjectSearcher CreateManagementObjectSearcher(ObjectQuery query);

    ManagementObjectSearcher CreateManagementObjectSearcher(string queryString);
}
