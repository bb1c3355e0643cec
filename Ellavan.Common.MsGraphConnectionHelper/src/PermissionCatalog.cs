// Written from its callers (BasicAuthMetadataFactory, ModernAuthMetadataFactory): the permissions of
// each collector's registration as Permission objects, taken from the tables of
// Ellavan.Common.AzureApiHelper (038): the delegated ones are required, the application ones are
// what a basic-auth (user sign-in) registration no longer keeps.
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MicrosoftGraph.Permissions;

internal static class PermissionCatalog
{
	public static List<Permission> BasicAuthTeamsRequiredPermissions() => Delegated(AzureApplicationType.Teams);

	public static List<Permission> BasicAuthAzureAdRequiredPermissions() => Delegated(AzureApplicationType.AzureAd);

	public static List<Permission> BasicAuthAzureAdRequiredApplicationPermissions() => Application(AzureApplicationType.AzureAd);

	public static List<Permission> BasicAuthExchangeOnlineRequiredPermissions() => Delegated(AzureApplicationType.ExchangeOnline);

	public static List<Permission> BasicAuthExchangeOnlineRequiredApplicationPermissions() => Application(AzureApplicationType.ExchangeOnline);

	public static List<Permission> BasicAuthExchangePowershellRequiredPermissions() => Delegated(AzureApplicationType.ExchangeOnlinePowershell);

	/// <summary>The named set: "ExchangeOnlineSitPermissions" is the state-in-time collector's; another name has none.</summary>
	public static List<Permission> BasicAuthSitRequiredPermissions(string setName)
	{
		return setName == "ExchangeOnlineSitPermissions"
			? Delegated(AzureApplicationType.ExchangeOnlineStateInTime)
			: new List<Permission>();
	}

	private static List<Permission> Delegated(AzureApplicationType type)
	{
		return AzureApplicationPermissions.GetPermissions(type).Select(p => new Permission(p.Key, p.Value, PermissionType.Scope)).ToList();
	}

	private static List<Permission> Application(AzureApplicationType type)
	{
		return AzureApplicationRoles.GetRoles(type, null).Select(p => new Permission(p.Key, p.Value, PermissionType.Role)).ToList();
	}
}

internal static class ScopeCatalog
{
	/// <summary>The delegated permission Exchange Online PowerShell signs in with.</summary>
	public static Permission GetExchangeOnlinePowerShellScope()
	{
		return new Permission(GraphApiConstants.ExchangeOnlineId, "Exchange.Manage", PermissionType.Scope);
	}
}
