/*
 * Switches the shared product info into Teams mode and builds the folder and file names used by
 * the Teams writers. Most paths start at the short-term data path from the current data path
 * resolver, then go down through the container id, a Data folder and the item id. The event temp
 * folder instead starts at the resolver's base data path and the sub-product name. File names are
 * the given time formatted to the second, so they sort in time order.
 */
using System;
using System.IO;
using Ellavan.O365.Spa.Core.Configurations;
using static Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;

namespace Ellavan.O365.Spa.Core.Teams
{
	public static class TeamsHelper
	{
		// The host's second-argument words (StartupOptions); their values are not in the tree,
		// so plain names were chosen here.
		public const string Command = "teams";
		public const string CommandWithHandle = "teamswithhandle";
		public const string ConfigToolModeParameter = "configtool";

		/// <summary>
		/// Sets static product fields, so every later reader of ProductInfo in the process sees the
		/// Teams values; it has to run before code that expects them.
		/// </summary>
		public static void SetForTeams()
		{
			ProductInfo.isForTeams = true;
			ProductInfo.auditSystemId = new Guid(TeamsProductInfoConsts.TeamsCollectorId);
			ProductInfo.subProductCode = TeamsProductInfoConsts.TeamsProductCode;

			SpaOnlineCollectorNode.Name = TeamsProductInfoConsts.TeamsCollectorId;
		}

		public static string GetTempDataFolder(IConsoleConfiguration configuration)
		{
			// This folder is built from the configured temp data path, not from the data path
			// resolver.
			string result = Path.Combine(configuration.TempDataPath, "Siem");
			return result;
		}

		public static string GetTeamsChangesFolder(IConsoleConfiguration configuration)
		{
			var shortTermFolder = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm);

			return Path.Combine(shortTermFolder, configuration.Item.Key.ContainerId,
				"Data", configuration.Item.Key.ItemId, ".Siem", ".use");
		}

		public static string GetTeamsSitFolder(string containerId, string itemId)
		{
			var shortTermFolder = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm);

			return Path.Combine(shortTermFolder, containerId,
				"Data", itemId, ".SIT.use");
		}

		public static string GetTeamsEventTempFolder(string containerId)
		{
			var path = Path.Combine(ProductConfigurationHelper.DataPathResolver.GetBaseDataPath(), ProductInfo.Get().SubProductName,
				"Events",
				containerId);
			return path;
		}

		public static string GetTeamsEventFolder(string containerId, string itemId)
		{
			var uebase = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm);
			var path = Path.Combine(uebase, containerId, "Data");
			// A null item id, such as the one passed when a site URL cannot be resolved, drops the
			// item level and gives short-term/container/Data/.Siem/.use.audit.
			if (itemId != null)
			{
				// content container ids will not have this
				path = Path.Combine(path, itemId);
			}
			path = Path.Combine(path, ".Siem", ".use.audit");
			return path;
		}
		public static string GetTeamsSitEventFolder(string containerId, string itemId)
		{
			var uebase = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(Ellavan.Common.DataPathResolver.WellKnownDataPath.ShortTerm);
			var path = Path.Combine(uebase, containerId, "Data");
			if (itemId != null)
			{
				// content container ids will not have this
				path = Path.Combine(path, itemId);
			}
			// SIT events go to .SIT.use/.use.audit instead of .Siem/.use.audit, under the same
			// container and item.
			path = Path.Combine(path, ".SIT.use", ".use.audit");
			return path;
		}

		public static string GetTeamsSitFile(string containerId, string itemId, DateTime time)
		{
			var folder = GetTeamsSitFolder(containerId, itemId);
			var fileName = GetFileName(time) + ResourceStrings.GetString(977378383);
			return Path.Combine(folder, fileName);
		}

		public static string GetFileName(DateTime time)
		{
			// Uses a 24-hour clock to the second, so 14:03:09 ends in 140309 and two calls in the
			// same second get the same name.
			return time.ToString("yyyyMMddHHmmss");
		}
	}
}
