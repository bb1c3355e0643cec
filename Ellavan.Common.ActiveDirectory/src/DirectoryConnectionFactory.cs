/*
 * Builds the framework objects used to reach a directory or management service: directory entries
 * and searchers, LDAP connections, directory contexts, and management scopes and searchers. One
 * shared instance serves all four factory interfaces, and the static accessors hand it out under
 * each of them. A single signing flag, set through SetUseSigning, is read each time a directory
 * entry or LDAP connection is created, so changing it affects only objects built afterwards.
 * Searchers, contexts and management objects are plain constructor calls that pass their arguments
 * straight through.
 */
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Management;
using System.Net;

internal sealed class DirectoryConnectionFactory : IDirectoryFactory, ILdapConnectionFactory, IDirectoryContextFactory, IManagementFactory
{
	/// <summary>
	/// Held on the one shared instance, so every caller sees the same value. It starts false, so by
	/// default entries get Secure alone and LDAP sessions have signing and sealing turned off.
	/// </summary>
	private bool useSigning;

	private static readonly DirectoryConnectionFactory instance = new DirectoryConnectionFactory();

	public static IDirectoryFactory AsDirectoryAccess()
	{
		return instance;
	}

	public static ILdapConnectionFactory AsLdapAccess()
	{
		return instance;
	}

	public static IDirectoryContextFactory AsManagementAccess()
	{
		return instance;
	}

	public static IManagementFactory AsDirectoryContextAccess()
	{
		return instance;
	}

	/// <summary>
	/// Changes the flag for all callers at once. Entries and connections created earlier keep the
	/// settings they were given when they were built.
	/// </summary>
	public static void SetUseSigning(bool useSigning)
	{
		instance.useSigning = useSigning;
	}

	public DirectoryEntry CreateDirectoryEntry(object adsObject)
	{
		DirectoryEntry result = new DirectoryEntry(adsObject);
		// The flag is read here at creation time, not when the entry is later bound or used.
		result.AuthenticationType = GetAuthenticationTypes(useSigning);
		return result;
	}

	/// <summary>
	/// Goes through the path overload, so the entry gets the signing-derived authentication type
	/// before the credentials are set on it.
	/// </summary>
	public DirectoryEntry CreateDirectoryEntry(string path, string username, string password)
	{
		DirectoryEntry result = CreateDirectoryEntry(path);
		result.Username = username;
		result.Password = password;
		return result;
	}

	/// <summary>
	/// Uses the caller's authentication type exactly as given; the signing flag is not applied on
	/// this path.
	/// </summary>
	public DirectoryEntry CreateDirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
	{
		return new DirectoryEntry(path, username, password, authenticationType);
	}

	public DirectoryEntry CreateDirectoryEntry(string path)
	{
		DirectoryEntry result = new DirectoryEntry(path);
		result.AuthenticationType = GetAuthenticationTypes(useSigning);
		return result;
	}

	public DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot)
	{
		return new DirectorySearcher(searchRoot);
	}

	public DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot, string filter)
	{
		return new DirectorySearcher(searchRoot, filter);
	}

	public DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
	{
		return new DirectorySearcher(searchRoot, filter, propertiesToLoad);
	}

	public DirectorySearcher CreateDirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, System.DirectoryServices.SearchScope scope)
	{
		return new DirectorySearcher(searchRoot, filter, propertiesToLoad, scope);
	}

	/// <summary>
	/// These overloads chain down to the four-argument one. A server string becomes an identifier,
	/// a missing credential becomes null and a missing auth type becomes Negotiate, so every
	/// connection picks up the signing setting in one place.
	/// </summary>
	public LdapConnection CreateLdapConnection(string server)
	{
		return CreateLdapConnection(new LdapDirectoryIdentifier(server));
	}

	public LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier)
	{
		return CreateLdapConnection(identifier, null);
	}

	public LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential)
	{
		return CreateLdapConnection(identifier, credential, AuthType.Negotiate);
	}

	public LdapConnection CreateLdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential, AuthType authType)
	{
		LdapConnection ldapConnection = new LdapConnection(identifier, credential, authType);
		LdapSessionOptions sessionOptions = ldapConnection.SessionOptions;
		// Sealing and signing are always switched on or off together, following the shared flag.
		sessionOptions.Sealing = useSigning;
		sessionOptions.Signing = useSigning;
		return ldapConnection;
	}

	public DirectoryContext CreateDirectoryContext(DirectoryContextType contextType, string name, string username, string password)
	{
		return new DirectoryContext(contextType, name, username, password);
	}

	public DirectoryContext CreateDirectoryContext(DirectoryContextType contextType, string name)
	{
		return new DirectoryContext(contextType, name);
	}

	public ManagementScope CreateManagementScope()
	{
		return new ManagementScope();
	}

	public ManagementScope CreateManagementScope(ManagementPath path)
	{
		return new ManagementScope(path);
	}

	public ManagementScope CreateManagementScope(ManagementPath path, ConnectionOptions connectionOptions)
	{
		return new ManagementScope(path, connectionOptions);
	}

	public ManagementScope CreateManagementScope(string path)
	{
		return new ManagementScope(path);
	}

	public ManagementScope CreateManagementScope(string path, ConnectionOptions connectionOptions)
	{
		return new ManagementScope(path, connectionOptions);
	}

	public ManagementObjectSearcher CreateManagementObjectSearcher()
	{
		return new ManagementObjectSearcher();
	}

	public ManagementObjectSearcher CreateManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
	{
		return new ManagementObjectSearcher(scope, query);
	}

	public ManagementObjectSearcher CreateManagementObjectSearcher(ManagementScope scope, ObjectQuery query, EnumerationOptions options)
	{
		return new ManagementObjectSearcher(scope, query, options);
	}

	public ManagementObjectSearcher CreateManagementObjectSearcher(ObjectQuery query)
	{
		return new ManagementObjectSearcher(query);
	}

	public ManagementObjectSearcher CreateManagementObjectSearcher(string queryString)
	{
		return new ManagementObjectSearcher(queryString);
	}

	/// <summary>
	/// Always starts from Secure and adds Signing and Sealing only when the flag is set, so true
	/// gives Secure|Signing|Sealing and false gives Secure alone. Both callers pass the instance
	/// field as the argument.
	/// </summary>
	private AuthenticationTypes GetAuthenticationTypes(bool useSigning)
	{
		AuthenticationTypes authenticationTypes = AuthenticationTypes.Secure;
		if (useSigning)
		{
			authenticationTypes |= AuthenticationTypes.Signing | AuthenticationTypes.Sealing;
		}
		return authenticationTypes;
	}
}
