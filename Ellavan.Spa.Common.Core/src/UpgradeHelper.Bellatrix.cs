/*
 * Moves stored item configurations and omit-list files from an older key and event-id scheme to
 * the current one. GetPreviousToCurrentItemUpgradeMap pairs each previous key that has no item id
 * with a current key that matches it apart from the item id. Each pair can then go to
 * UpgradeHostConfigurationManager, which re-keys the stored configuration by removing it and
 * adding it back under the new key. UpgradeOmitList rewrites an omit-list file line by line
 * through a temporary ".upg" file, swapping mapped event ids for their new ones. The class is
 * marked obsolete as an error, so any code referencing it fails to compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Common.Logging;

namespace Ellavan.Spa.Common.Core
{
	public static partial class UpgradeHelper
	{
		[Obsolete("Upgrade to Bellatrix is not being supported anymore.", true)]
		public static class Bellatrix
		{
			/// <summary>
			/// Maps an old event id to the id that replaces it in an omit list, and is meant to be
			/// passed to UpgradeOmitList; for example, a line reading 1106 is rewritten as 1119.
			/// </summary>
			public static Dictionary<int, int> SPA_UpgradeOmitListMap = new Dictionary<int, int>
			{
				{1106, 1119},
				{1107, 1120},
				{1114, 1121},
				{1115, 1122},
				{1116, 1123},
				{1117, 1124},
				{1118, 1125},
			};

			/// <summary>
			/// Plays the same role as the map above for a second omit list; for example, 3112 is
			/// rewritten as 3120.
			/// </summary>
			public static Dictionary<int, int> SPO_UpgradeOmitListMap = new Dictionary<int, int>
			{
				{3103, 3117},
				{3104, 3118},
				{3105, 3119},
				{3112, 3120},
				{3113, 3121},
				{3114, 3122},
				{3115, 3123},
				{3116, 3124},
			};

			public static IDictionary<HostItemKey, HostItemKey> GetPreviousToCurrentItemUpgradeMap<TItemConfiguration, TManagedObjectNode>(IDictionary<HostItemKey, TItemConfiguration> previousItems, IDictionary<HostItemKey, ManagedObjectParameters<TManagedObjectNode>> currentItems)
				where TManagedObjectNode : class, IManagedObjectNode
			{
				var previousToCurrentItemUpgradeMap = new Dictionary<HostItemKey, HostItemKey>();
				// Only previous keys without an item id are candidates, so keys that already carry
				// one never appear in the result.
				foreach (var previousItemKey in previousItems.Keys.Where(_ => string.IsNullOrEmpty(_.ItemId)))
				{
					// Linear scan over the current keys in which the first key equal apart from
					// the item id wins; a previous key with no match is simply left unmapped.
					var currentItemKey = currentItems.Keys.FirstOrDefault(_ => previousItemKey.EqualsIgnoreItemId(_));
					if (currentItemKey != null)
					{
						// Add cannot see a duplicate here because each previous key comes from a
						// dictionary's own key set.
						previousToCurrentItemUpgradeMap.Add(previousItemKey, currentItemKey);
					}
				}
				return previousToCurrentItemUpgradeMap;
			}
			public static void UpgradeHostConfigurationManager<TItemConfiguration>(
				IHostConfigurationManager<HostItemKey, TItemConfiguration> hostConfigurationManager,
				HostItemKey previousItemKey, HostItemKey currentItemKey) where TItemConfiguration : HostItemConfiguration<HostItemKey>
			{
				UpgradeHelper.log.Info(string.Format($"Upgrade item with key '{previousItemKey}' to item with key '{currentItemKey}'"));

				// Throws before anything is removed when the previous key is absent.
				TItemConfiguration itemConfiguration = hostConfigurationManager.TryGetItemByKey(previousItemKey)
					?? throw new InvalidOperationException("There is no upgrade item with such key");

				// The item is detached from the old key first, then its Key is changed and it is
				// added under the new key; if the add fails, the item stays removed and the
				// exception is thrown.
				if (!hostConfigurationManager.TryRemoveItem(previousItemKey))
				{
					throw new InvalidOperationException("Cannot remove the upgrade item from the the configuration manager");
				}

				// Keeps the configuration's own Key in step with the key it will be stored under.
				itemConfiguration.Key = currentItemKey;
				if (!hostConfigurationManager.TryAddItem(currentItemKey, itemConfiguration))
				{
					throw new InvalidOperationException("Cannot add the upgrade item to the configuration manager");
				}

				UpgradeHelper.log.Info(string.Format($"Upgrade item with key '{previousItemKey}' to item with key '{currentItemKey}' has been finished"));
			}
			public static void UpgradeLoadedConfiguration<TItemConfiguration>(
				TItemConfiguration configuration, HostItemKey currentItemKey) where TItemConfiguration : HostItemConfiguration<HostItemKey>
			{
				((HostItemConfiguration<HostItemKey>)configuration).Key = currentItemKey;
			}
			public static void UpgradeOmitList(string omitListFilename, Dictionary<int, int> upgradeOmitListMap)
			{
				UpgradeHelper.log.Info($"Upgrade omit file <{omitListFilename}>");
				string upgradeTempFilename = omitListFilename + ".upg";

				// A missing original next to an existing .upg file is the state left when a run
				// stops between the delete and the move below, so finishing the move here lets the
				// upgrade resume.
				if (!File.Exists(omitListFilename))
				{
					if (File.Exists(upgradeTempFilename))
					{
						File.Move(upgradeTempFilename, omitListFilename);
						UpgradeHelper.log.Info($"Upgrade omit file <{omitListFilename}> has been finished");
					}
					else
					{
						UpgradeHelper.log.Info($"Upgrade omit file <{omitListFilename}> does not exist, upgrade has been finished");
					}
					return;
				}

				StringBuilder newContent = new StringBuilder();
				using (StreamReader oldOmitListFile = File.OpenText(omitListFilename))
				{
					string omitString;
					while ((omitString = oldOmitListFile.ReadLine()) != null)
					{
						// Non-integer lines and integers absent from the map are copied unchanged,
						// while a mapped id becomes a comment line plus the new id; for example,
						// 1107 becomes "# Omit Message - EventID=1107:" followed by 1120.
						if (int.TryParse(omitString, out var omitNumber) && upgradeOmitListMap.Keys.Contains(omitNumber))
						{
							newContent.AppendLine($"# Omit Message - EventID={omitNumber}:");
							newContent.AppendLine(upgradeOmitListMap[omitNumber].ToString());
						}
						else
						{
							newContent.AppendLine(omitString);
						}
					}
				}
				// Removes a temp file left from an earlier run before the new content is written.
				if (File.Exists(upgradeTempFilename))
				{
					File.Delete(upgradeTempFilename);
				}

				// The temp file is fully written before the original is deleted, so at every point
				// one complete copy exists on disk, which the missing-file branch above relies on.
				File.WriteAllText(upgradeTempFilename, newContent.ToString());
				File.Delete(omitListFilename);
				File.Move(upgradeTempFilename, omitListFilename);
				UpgradeHelper.log.Info($"Upgrade omit file <{omitListFilename}> has been finished");
			}
		}
	}
}    // namespace Ellavan.Spa.Common.Core
