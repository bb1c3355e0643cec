using System.Collections.Generic;

using Ellavan.Common.AzureAd;
using Ellavan.Common.MicrosoftGraph.Permissions;

/// <summary>
/// Every method builds a new list per call, so callers can modify the result without affecting
/// later calls.
/// </summary>
internal static class PermissionLists
{
	public static List<Permission> GetDefaultGraphPermissions()
	{
		return new List<Permission>
		{
			new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.Read")	// Sign in and read user profile
			, new Permission("7ab1d382-f21e-4acd-a863-ba3e13f7da61", "Directory.Read.All")	// Read directory data
		};
	}

	/// <summary>
	/// Reads the mail read permission name from the endpoint settings and delegates to the string
	/// overload.
	/// </summary>
	public static List<Permission> GetPermissionsFor(ApiEndpointPermissions permissions)
	{
		return GetPermissionsFor(permissions.ExchangeOnlineStateInTimeMailReadPermission);
	}

	/// <summary>
	/// The name is not checked here; it is paired with the same identifier as User.Read.
	/// </summary>
	public static List<Permission> GetPermissionsFor(string exchangeOnlineStateInTimeMailReadPermission)
	{
		return new List<Permission>
		{
			new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.Read")	// Sign in and read user profile
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", exchangeOnlineStateInTimeMailReadPermission)
		};
	}

	public static List<Permission> GetMailPermissions()
	{
		return new List<Permission>
		{
			new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.Read")	// Sign in and read user profile
			, new Permission("88f07143-eaff-41cd-95f1-c44c713065f8", "Application.Read.All")
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "ServiceHealth.Read.All")
		};
	}

	public static List<Permission> GetDirectoryPermissions()
	{
		return new List<Permission>
		{
			new Permission("7ab1d382-f21e-4acd-a863-ba3e13f7da61", "Directory.Read.All")	// Read directory data
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.ReadBasic.All")	// Read all users' basic profiles
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.Read")	// Sign in and read user profile
		};
	}

	/// <summary>
	/// Same three entries as the directory set, plus Org.Read.
	/// </summary>
	public static List<Permission> GetFullPermissions()
	{
		return new List<Permission>
		{
			new Permission("7ab1d382-f21e-4acd-a863-ba3e13f7da61", "Directory.Read.All")	// Read directory data
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.Read")	// Sign in and read user profile
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "User.ReadBasic.All")	// Read all users' basic profiles
			, new Permission("e1fe6dd8-ba31-4d61-89e7-88639da4683d", "Org.Read")
		};
	}
}
